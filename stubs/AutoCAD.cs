// Stand-in for AutoCAD's .NET API, which is not here: only the members that ReportCAD and the
// host program call. The drawing lives in memory; edits apply at once, and a transaction that is
// disposed without Commit does not roll them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d { }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByColor, ByAci }

    public class Color
    {
        // Red, green and blue of the standard index colours 1 to 9.
        static readonly byte[][] IndexColours =
        {
            null, new byte[] { 255, 0, 0 }, new byte[] { 255, 255, 0 }, new byte[] { 0, 255, 0 },
            new byte[] { 0, 255, 255 }, new byte[] { 0, 0, 255 }, new byte[] { 255, 0, 255 },
            new byte[] { 255, 255, 255 }, new byte[] { 65, 65, 65 }, new byte[] { 128, 128, 128 }
        };
        ColorMethod method;
        byte[] rgb;
        short index;

        public static Color FromRgb(byte red, byte green, byte blue) =>
            new Color { method = ColorMethod.ByColor, rgb = new[] { red, green, blue } };

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) =>
            new Color { method = colorMethod, index = colorIndex };

        /// <summary>The index colour itself, or for a true colour the nearest standard index colour.</summary>
        public short ColorIndex => method == ColorMethod.ByAci ? index : (short)Enumerable.Range(1, 9)
            .OrderBy(i => Enumerable.Range(0, 3).Sum(c => (IndexColours[i][c] - rgb[c]) * (IndexColours[i][c] - rgb[c])))
            .First();

        public override string ToString() => method == ColorMethod.ByAci ? "index " + index : string.Join(",", rgb);
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum DxfCode { Text = 1 }

    public enum LineWeight
    {
        ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1,
        LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9, LineWeight013 = 13, LineWeight015 = 15,
        LineWeight018 = 18, LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30, LineWeight035 = 35,
        LineWeight040 = 40, LineWeight050 = 50, LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70,
        LineWeight080 = 80, LineWeight090 = 90, LineWeight100 = 100, LineWeight106 = 106, LineWeight120 = 120,
        LineWeight140 = 140, LineWeight158 = 158, LineWeight200 = 200, LineWeight211 = 211
    }

    public struct ObjectId
    {
        readonly DBObject target;

        internal ObjectId(DBObject target) { this.target = target; }

        public static readonly ObjectId Null = new ObjectId();

        public DBObject GetObject(OpenMode mode) => target ?? throw new InvalidOperationException("Null object id");

        public static bool operator ==(ObjectId a, ObjectId b) => a.target == b.target;
        public static bool operator !=(ObjectId a, ObjectId b) => a.target != b.target;
        public override bool Equals(object obj) => obj is ObjectId id && id == this;
        public override int GetHashCode() => target?.GetHashCode() ?? 0;
    }

    public class DBObject
    {
        public ObjectId ObjectId => new ObjectId(this);
        /// <summary>
        /// Open modes are not tracked in this stub: both calls do nothing and any object can be
        /// changed, whereas AutoCAD throws eNotOpenForWrite when an object opened for read is
        /// modified.
        /// </summary>
        public void UpgradeOpen() { }
        public void DowngradeOpen() { }
    }

    public class Database
    {
        readonly LayerTable layers = new LayerTable();
        readonly LinetypeTable linetypes = new LinetypeTable();
        readonly DBDictionary namedObjects = new DBDictionary();

        public Database()
        {
            foreach (string name in new[] { "ByBlock", "ByLayer", "Continuous" })
                linetypes.Add(new LinetypeTableRecord { Name = name });
            layers.Linetypes = linetypes;
            Clayer = layers.Add(new LayerTableRecord { Name = "0" });
        }

        public ObjectId LayerTableId => layers.ObjectId;
        public ObjectId LinetypeTableId => linetypes.ObjectId;
        public ObjectId NamedObjectsDictionaryId => namedObjects.ObjectId;
        public ObjectId Clayer { get; set; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    public static class HostApplicationServices
    {
        /// <summary>
        /// Always the current document's database in this stub; in AutoCAD, WorkingDatabase can
        /// also be set to another database.
        /// </summary>
        public static Database WorkingDatabase => ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);
        public void Commit() { }
        public void Dispose() { }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class LinetypeTableRecord : SymbolTableRecord { }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get; set; } = Color.FromColorIndex(ColorMethod.ByAci, 7);
        public ObjectId LinetypeObjectId { get; set; }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
    }

    /// <summary>Names match without regard to case, as in AutoCAD.</summary>
    public class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        SymbolTableRecord Find(string name) =>
            records.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public bool Has(string name) => Find(name) != null;

        public ObjectId this[string name] => (Find(name) ?? throw new KeyNotFoundException(name)).ObjectId;

        public virtual ObjectId Add(SymbolTableRecord record)
        {
            // A duplicate name throws ArgumentException in this stub, where AutoCAD throws its
            // Runtime.Exception with the status DuplicateRecordName.
            if (Has(record.Name)) throw new ArgumentException("Duplicate record name: " + record.Name);
            records.Add(record);
            return record.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => records.Select(r => r.ObjectId).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LinetypeTable : SymbolTable { }

    public class LayerTable : SymbolTable
    {
        internal LinetypeTable Linetypes;

        /// <summary>A new layer starts with the linetype Continuous.</summary>
        public override ObjectId Add(SymbolTableRecord record)
        {
            ObjectId id = base.Add(record);
            ((LayerTableRecord)record).LinetypeObjectId = Linetypes["Continuous"];
            return id;
        }
    }

    public class DBDictionary : DBObject
    {
        readonly Dictionary<string, DBObject> entries = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string key) => entries.ContainsKey(key);

        public ObjectId SetAt(string key, DBObject value)
        {
            entries[key] = value;
            return value.ObjectId;
        }

        public ObjectId GetAt(string key) => entries[key].ObjectId;
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public struct TypedValue
    {
        /// <summary>
        /// The type code is dropped in this stub, unlike AutoCAD's TypedValue, which keeps it in
        /// TypeCode.
        /// </summary>
        public TypedValue(int typeCode, object value) { Value = value; }
        public object Value { get; }
    }

    public class ResultBuffer
    {
        readonly TypedValue[] values;
        public ResultBuffer(params TypedValue[] values) { this.values = values; }
        public TypedValue[] AsArray() => (TypedValue[])values.Clone();
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        public void WriteMessage(string message) => ApplicationServices.Application.Write(message);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        internal static HostWindow MainWindow;

        /// <summary>Shows the form owned by the host's window and returns at once.</summary>
        public static void ShowModelessDialog(Form formToShow) => formToShow.Show(MainWindow);

        /// <summary>Adds text to the command history, which is also written to standard output.</summary>
        internal static void Write(string text)
        {
            Console.Write(text);
            MainWindow?.Write(text);
        }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs { }

    /// <summary>It starts with one drawing, Drawing1, current.</summary>
    public class DocumentCollection
    {
        Document active = new Document("Drawing1");

        public event DocumentCollectionEventHandler DocumentCreateStarted;
        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDeactivated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;

        public Document MdiActiveDocument
        {
            get => active;
            set
            {
                DocumentToBeDeactivated?.Invoke(this, new DocumentCollectionEventArgs());
                active = value;
                DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs());
            }
        }

        /// <summary>Adds a new drawing and makes it current.</summary>
        public Document Add(string name)
        {
            DocumentCreateStarted?.Invoke(this, new DocumentCollectionEventArgs());
            Document document = new Document(name);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs());
            MdiActiveDocument = document;
            return document;
        }
    }

    public class Document
    {
        internal Document(string name) { Name = name; }
        public string Name { get; }
        public Database Database { get; } = new Database();
        public Editor Editor { get; } = new Editor();
        public Window Window { get; } = new Window();
        /// <summary>
        /// LockDocument locks nothing in this stub, whereas AutoCAD's lock holds the document until
        /// it is disposed.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }

    public class Window
    {
        /// <summary>
        /// Always zero in this stub, unlike AutoCAD, which gives the document window's handle.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
    }
}

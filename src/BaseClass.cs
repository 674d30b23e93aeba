/*
 * Reads a settings record stored in the drawing's named objects dictionary and uses it to make
 * sure certain layers exist with a stored color, linetype and line weight. CreateFireLayers first
 * checks for the "ZLSZ" entry with is_HasNamedDictionary. It then pulls that entry's values
 * through GetXrecordinDictionary and walks them as fixed 8-value records. GetNamedDictionary and
 * AddXrecordinDictionary form the write side: the first finds or creates a sub-dictionary under a
 * key, and the second stores a ResultBuffer in it as an Xrecord under the fixed entry "bbbb", the
 * same entry the reader fetches. Every method locks the active document and focuses its window
 * before working on the shared static db.
 */
using System;
using System.Linq;

using System.Runtime.InteropServices;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

using MegApp2010;

namespace ReportCAD
{
    /// <summary>
    /// Holds state shared with Command. db and ed are bound to whichever document is active when
    /// the class is first touched, and Command rebinds them when another document becomes current,
    /// so the methods here act on that document's database.
    /// </summary>
    public static class BaseClass
    {
        /// <summary>
        /// Layer-creation helper used by CreateFireLayers. Command replaces it with a new instance
        /// whenever the current document changes.
        /// </summary>
        public static MegDataBase megData = new MegDataBase();
        public static MegEditInput megEdit = new MegEditInput();
        public static MegTrans megTrans = new MegTrans();
        /// <summary>
        /// Stays null until Command.StartInI stores the first active document there. StartInI
        /// relies on that null check to register its event handlers just once.
        /// </summary>
        public static Document m_doc ;
        /// <summary>
        /// Evaluated once, at static initialization, so it keeps the first document's database
        /// until Command reassigns it. The dictionary methods read NamedObjectsDictionaryId from
        /// this field, not from the document they lock.
        /// </summary>
        public static Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
        public static Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
        public static DocumentCollection docs = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
        /// <summary>
        /// Reset to ObjectId.Null at the start of CreateFireLayers. When it returns, this holds the
        /// id of the last matched layer, whether found or created.
        /// </summary>
        public static ObjectId layerId;

        /// <summary>
        /// Win32 SetFocus, called with the active document window's handle before each database
        /// operation below.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern System.IntPtr SetFocus(IntPtr hwnd);

        /// <summary>
        /// Returns false when the "ZLSZ" entry is absent or any step throws, such as a missing
        /// index, a non-numeric field or a color value outside a byte. Otherwise it returns true,
        /// even if no record matched either label. Layers that already exist are left untouched;
        /// only newly created layers receive the stored color, linetype and line weight.
        /// </summary>
        public static bool CreateFireLayers()
        {
            try
            {
                //activeEditorControl（Revit图纸不支持 解锁问题 解决文档激活问题）
                using (Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    SetFocus(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Window.Handle);
                    layerId = ObjectId.Null;
                    if (!is_HasNamedDictionary("ZLSZ")) { return false; }
                    // The values form consecutive 8-value records: label, color flag, layer name,
                    // red, green, blue, linetype name and line weight. Record i starts at i * 8,
                    // so i = 3 reads indices 24 to 31.
                    TypedValue[] values = GetXrecordinDictionary("ZLSZ").AsArray();
                    string layerName = "";
                    // Exactly 74 records are read, which needs at least 592 values. A shorter
                    // buffer throws at the first missing index, and the outer catch turns that
                    // into false; layers from earlier records stay created because their
                    // transactions were already committed.
                    for (int i = 0; i < 74; i++)
                    {
                        // Only records whose label equals one of two fixed strings are processed;
                        // all others are skipped. string.Compare here is culture-sensitive and
                        // case-sensitive. The else-if branch below repeats these same steps for
                        // the second label.
                        if (string.Compare(values[i * 8].Value.ToString(), "消防文字") == 0)
                        {
                            bool useColorIndex = false;
                            // A flag of exactly 1 selects an ACI color, and any other integer
                            // keeps the true RGB color. A flag that is not an integer makes
                            // int.Parse throw, so the method returns false.
                            if (int.Parse(values[i * 8 + 1].Value.ToString()) == 1)
                            {
                                useColorIndex = true;
                            }
                            else { useColorIndex = false; }
                            layerName = values[i * 8 + 2].Value.ToString();
                            layerId = ObjectId.Null;
                            // Scans every layer record for a name equal to layerName using ==,
                            // which is case-sensitive. The lookup is read-only; the commit only
                            // closes the transaction.
                            using (var trs = db.TransactionManager.StartTransaction())
                            {
                                LayerTable lt = (LayerTable)trs.GetObject(db.LayerTableId, OpenMode.ForRead);
                                foreach (ObjectId id in lt)
                                {
                                    LayerTableRecord layer = (LayerTableRecord)trs.GetObject(id, OpenMode.ForRead);
                                    if (layer.Name == layerName) { layerId = id; }
                                }
                                trs.Commit();
                            }
                            // Only a layer not already present is created and configured.
                            if (layerId == ObjectId.Null)
                            {
                                //1 颜色 
                                byte r = byte.Parse(values[i * 8 + 3].Value.ToString());
                                byte g = byte.Parse(values[i * 8 + 4].Value.ToString());
                                byte b = byte.Parse(values[i * 8 + 5].Value.ToString());
                                // Each channel must parse as a byte from 0 to 255. For example,
                                // "300" throws and the whole method returns false.
                                Color color = Color.FromRgb(r, g, b);
                                if (!useColorIndex)
                                {
                                    layerId = megData.CreateLayer(layerName, color, false);
                                }
                                else
                                {
                                    // In ACI mode the RGB triple is used only to obtain
                                    // color.ColorIndex, which then becomes the layer's index
                                    // color.
                                    layerId = megData.CreateLayer(layerName, Color.FromColorIndex(ColorMethod.ByAci, color.ColorIndex), false);
                                }
                                //2 更改图层属性
                                using (var trs = db.TransactionManager.StartTransaction())
                                {
                                    // Reopens the new layer for write to set its linetype and line
                                    // weight. ObjectId.GetObject on the linetype table below runs
                                    // inside this same top transaction.
                                    LayerTableRecord mcbc = (LayerTableRecord)trs.GetObject(layerId, OpenMode.ForWrite);

                                    ObjectId lineTypeId;
                                    LinetypeTable acLineTypeTbl;
                                    acLineTypeTbl = db.LinetypeTableId.GetObject(OpenMode.ForRead) as LinetypeTable;
                                    string linetypeName = values[i * 8 + 6].Value.ToString();
                                    // A linetype name not loaded in the drawing falls back to
                                    // "Continuous" instead of failing.
                                    if (acLineTypeTbl.Has(linetypeName))
                                    {
                                        lineTypeId = acLineTypeTbl[linetypeName];
                                        mcbc.LinetypeObjectId = lineTypeId;
                                    }
                                    else { mcbc.LinetypeObjectId = acLineTypeTbl["Continuous"]; }

                                    // The stored number is matched against the fixed line weight
                                    // steps, in hundredths of a millimetre. For example, "25"
                                    // gives LineWeight025, "-1" gives ByLayer and "-3" gives
                                    // ByLineWeightDefault. A value with no branch, such as 12,
                                    // leaves the layer's line weight as CreateLayer set it.
                                    double line = double.Parse(values[i * 8 + 7].Value.ToString());
                                    if (line == -1)
                                    { mcbc.LineWeight = LineWeight.ByLayer; }
                                    else if (line == -2) { mcbc.LineWeight = LineWeight.ByBlock; }
                                    else if (line == -3) { mcbc.LineWeight = LineWeight.ByLineWeightDefault; }
                                    else if (line == 0) { mcbc.LineWeight = LineWeight.LineWeight000; }
                                    else if (line == 5) { mcbc.LineWeight = LineWeight.LineWeight005; }
                                    else if (line == 9) { mcbc.LineWeight = LineWeight.LineWeight009; }
                                    else if (line == 13) { mcbc.LineWeight = LineWeight.LineWeight013; }
                                    else if (line == 15) { mcbc.LineWeight = LineWeight.LineWeight015; }
                                    else if (line == 18) { mcbc.LineWeight = LineWeight.LineWeight018; }
                                    else if (line == 20) { mcbc.LineWeight = LineWeight.LineWeight020; }
                                    else if (line == 25) { mcbc.LineWeight = LineWeight.LineWeight025; }
                                    else if (line == 30) { mcbc.LineWeight = LineWeight.LineWeight030; }
                                    else if (line == 35) { mcbc.LineWeight = LineWeight.LineWeight035; }
                                    else if (line == 40) { mcbc.LineWeight = LineWeight.LineWeight040; }
                                    else if (line == 50) { mcbc.LineWeight = LineWeight.LineWeight050; }
                                    else if (line == 53) { mcbc.LineWeight = LineWeight.LineWeight053; }
                                    else if (line == 60) { mcbc.LineWeight = LineWeight.LineWeight060; }
                                    else if (line == 70) { mcbc.LineWeight = LineWeight.LineWeight070; }
                                    else if (line == 80) { mcbc.LineWeight = LineWeight.LineWeight080; }
                                    else if (line == 90) { mcbc.LineWeight = LineWeight.LineWeight090; }
                                    else if (line == 100) { mcbc.LineWeight = LineWeight.LineWeight100; }
                                    else if (line == 106) { mcbc.LineWeight = LineWeight.LineWeight106; }
                                    else if (line == 120) { mcbc.LineWeight = LineWeight.LineWeight120; }
                                    else if (line == 140) { mcbc.LineWeight = LineWeight.LineWeight140; }
                                    else if (line == 158) { mcbc.LineWeight = LineWeight.LineWeight158; }
                                    else if (line == 200) { mcbc.LineWeight = LineWeight.LineWeight200; }
                                    else if (line == 211) { mcbc.LineWeight = LineWeight.LineWeight211; }
                                    // Commits the linetype and line weight changes made to the
                                    // newly created layer.
                                    trs.Commit();
                                }
                            }
                        }

                        else if (string.Compare(values[i * 8].Value.ToString(), "消防填充") == 0)
                        {
                            // Same steps as the branch above, applied to records carrying the
                            // second label.
                            bool useColorIndex = false;
                            if (int.Parse(values[i * 8 + 1].Value.ToString()) == 1) { useColorIndex = true; }
                            else { useColorIndex = false; }
                            layerName = values[i * 8 + 2].Value.ToString();
                            layerId = ObjectId.Null;
                            using (var trs = db.TransactionManager.StartTransaction())
                            {
                                LayerTable lt = (LayerTable)trs.GetObject(db.LayerTableId, OpenMode.ForRead);
                                foreach (ObjectId id in lt)
                                {
                                    LayerTableRecord layer = (LayerTableRecord)trs.GetObject(id, OpenMode.ForRead);
                                    if (layer.Name == layerName) { layerId = id; }
                                }
                                trs.Commit();
                            }
                            if (layerId == ObjectId.Null)
                            {
                                //1 颜色 
                                byte r = byte.Parse(values[i * 8 + 3].Value.ToString());
                                byte g = byte.Parse(values[i * 8 + 4].Value.ToString());
                                byte b = byte.Parse(values[i * 8 + 5].Value.ToString());
                                Color color = Color.FromRgb(r, g, b);
                                if (!useColorIndex)
                                {
                                    layerId = megData.CreateLayer(layerName, color, false);
                                }
                                else
                                {
                                    layerId = megData.CreateLayer(layerName, Color.FromColorIndex(ColorMethod.ByAci, color.ColorIndex), false);
                                }
                                //2 更改图层属性
                                using (var trs = db.TransactionManager.StartTransaction())
                                {
                                    LayerTableRecord mcbc = (LayerTableRecord)trs.GetObject(layerId, OpenMode.ForWrite);
                                    ObjectId lineTypeId;
                                    LinetypeTable acLineTypeTbl;
                                    acLineTypeTbl = db.LinetypeTableId.GetObject(OpenMode.ForRead) as LinetypeTable;
                                    string linetypeName = values[i * 8 + 6].Value.ToString();
                                    if (acLineTypeTbl.Has(linetypeName))
                                    {
                                        lineTypeId = acLineTypeTbl[linetypeName];
                                        mcbc.LinetypeObjectId = lineTypeId;
                                    }
                                    else { mcbc.LinetypeObjectId = acLineTypeTbl["Continuous"]; }

                                    double line = double.Parse(values[i * 8 + 7].Value.ToString());
                                    if (line == -1)
                                    { mcbc.LineWeight = LineWeight.ByLayer; }
                                    else if (line == -2) { mcbc.LineWeight = LineWeight.ByBlock; }
                                    else if (line == -3) { mcbc.LineWeight = LineWeight.ByLineWeightDefault; }
                                    else if (line == 0) { mcbc.LineWeight = LineWeight.LineWeight000; }
                                    else if (line == 5) { mcbc.LineWeight = LineWeight.LineWeight005; }
                                    else if (line == 9) { mcbc.LineWeight = LineWeight.LineWeight009; }
                                    else if (line == 13) { mcbc.LineWeight = LineWeight.LineWeight013; }
                                    else if (line == 15) { mcbc.LineWeight = LineWeight.LineWeight015; }
                                    else if (line == 18) { mcbc.LineWeight = LineWeight.LineWeight018; }
                                    else if (line == 20) { mcbc.LineWeight = LineWeight.LineWeight020; }
                                    else if (line == 25) { mcbc.LineWeight = LineWeight.LineWeight025; }
                                    else if (line == 30) { mcbc.LineWeight = LineWeight.LineWeight030; }
                                    else if (line == 35) { mcbc.LineWeight = LineWeight.LineWeight035; }
                                    else if (line == 40) { mcbc.LineWeight = LineWeight.LineWeight040; }
                                    else if (line == 50) { mcbc.LineWeight = LineWeight.LineWeight050; }
                                    else if (line == 53) { mcbc.LineWeight = LineWeight.LineWeight053; }
                                    else if (line == 60) { mcbc.LineWeight = LineWeight.LineWeight060; }
                                    else if (line == 70) { mcbc.LineWeight = LineWeight.LineWeight070; }
                                    else if (line == 80) { mcbc.LineWeight = LineWeight.LineWeight080; }
                                    else if (line == 90) { mcbc.LineWeight = LineWeight.LineWeight090; }
                                    else if (line == 100) { mcbc.LineWeight = LineWeight.LineWeight100; }
                                    else if (line == 106) { mcbc.LineWeight = LineWeight.LineWeight106; }
                                    else if (line == 120) { mcbc.LineWeight = LineWeight.LineWeight120; }
                                    else if (line == 140) { mcbc.LineWeight = LineWeight.LineWeight140; }
                                    else if (line == 158) { mcbc.LineWeight = LineWeight.LineWeight158; }
                                    else if (line == 200) { mcbc.LineWeight = LineWeight.LineWeight200; }
                                    else if (line == 211) { mcbc.LineWeight = LineWeight.LineWeight211; }
                                    trs.Commit();
                                }
                            }
                        }
                    }
                    // Reached after all 74 records have been read, whether or not any label
                    // matched.
                    return true;
                }
            }
            catch
            {
                // Any exception ends the loop early. Layers created in earlier, already committed
                // transactions remain.
                return false;
            }
        }

        ////////////2020年8月19日 增加字典操作
        public static bool is_HasNamedDictionary(string searchKey)
        {
            // Reports whether db's named objects dictionary has the key. The method only reads and
            // commits nothing. Any failure, including one while locking, yields false.
            try
            {
                //activeEditorControl（Revit图纸不支持 解锁问题 解决文档激活问题）
                using (Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    SetFocus(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Window.Handle);
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            DBDictionary ndictionary = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                            if (ndictionary.Contains(searchKey)) { return true; }
                            else { return false; }
                        }
                        catch { return false; }
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the id stored under searchKey in the named objects dictionary. When the key is
        /// absent, it first adds an empty sub-dictionary there, so repeated calls with the same key
        /// return the same id. ObjectId.Null comes back if locking or opening fails.
        /// </summary>
        public static ObjectId GetNamedDictionary(string searchKey)
        {
            try
            {
                //activeEditorControl（Revit图纸不支持 解锁问题 解决文档激活问题）
                using (Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    SetFocus(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Window.Handle);
                    ObjectId objId = ObjectId.Null;
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            DBDictionary ndictionary = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                            if (!ndictionary.Contains(searchKey))
                            {
                                DBDictionary tableDictionary = new DBDictionary();
                                // The dictionary was opened for read, so it is upgraded before
                                // SetAt adds the entry and downgraded afterwards.
                                ndictionary.UpgradeOpen();
                                objId = ndictionary.SetAt(searchKey, tableDictionary);
                                // Registers the new dictionary with the transaction. Only this
                                // create path commits; the existing-key path just reads the id.
                                db.TransactionManager.AddNewlyCreatedDBObject(tableDictionary, true);
                                ndictionary.DowngradeOpen();
                                trans.Commit();
                            }
                            else { objId = ndictionary.GetAt(searchKey); }
                            return objId;
                        }
                        catch { return objId; }
                    }
                }
            }
            catch
            {
                return ObjectId.Null;
            }
        }

        /// <summary>
        /// Stores rb as an Xrecord under the fixed entry "bbbb" of the sub-dictionary at searchKey,
        /// which must already exist, for example from GetNamedDictionary. The method returns the
        /// sub-dictionary's id, not the Xrecord's. When the key is missing, nothing is written and
        /// ObjectId.Null is returned.
        /// </summary>
        public static ObjectId AddXrecordinDictionary(string searchKey, ResultBuffer rb)
        {
            try
            {
                //activeEditorControl（Revit图纸不支持 解锁问题 解决文档激活问题）
                using (Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    SetFocus(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Window.Handle);
                    ObjectId objId = ObjectId.Null;
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            DBDictionary ndictionary = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                            if (ndictionary.Contains(searchKey))
                            {
                                objId = ndictionary.GetAt(searchKey);
                                DBDictionary userDic = (DBDictionary)trans.GetObject(objId, OpenMode.ForWrite);
                                Xrecord x = new Xrecord();
                                x.Data = rb;
                                // SetAt with a key already present replaces that entry, so "bbbb"
                                // holds the buffer from the latest call.
                                userDic.SetAt("bbbb", x);
                                db.TransactionManager.AddNewlyCreatedDBObject(x, true);
                                trans.Commit();
                            }
                            return objId;
                        }
                        catch { return objId; }
                    }
                }
            }
            catch
            {
                return ObjectId.Null;
            }
        }

        /// <summary>
        /// Reads back what AddXrecordinDictionary wrote: the Data of the "bbbb" Xrecord inside the
        /// sub-dictionary at searchKey. An absent key, a missing "bbbb" entry or any other failure
        /// yields an empty ResultBuffer rather than null. CreateFireLayers then fails on its first
        /// index and returns false.
        /// </summary>
        public static ResultBuffer GetXrecordinDictionary(string searchKey)
        {
            try
            {
                //activeEditorControl（Revit图纸不支持 解锁问题 解决文档激活问题）
                using (Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    SetFocus(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Window.Handle);
                    ResultBuffer rb = new ResultBuffer();
                    ObjectId objId = ObjectId.Null;
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            DBDictionary ndictionary = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                            if (ndictionary.Contains(searchKey))
                            {
                                objId = ndictionary.GetAt(searchKey);
                                DBDictionary userDic = (DBDictionary)trans.GetObject(objId, OpenMode.ForWrite);
                                // GetAt throws when "bbbb" is absent, and the inner catch then
                                // returns the still-empty rb.
                                ObjectId rbId = userDic.GetAt("bbbb");
                                Xrecord x = (Xrecord)trans.GetObject(rbId, OpenMode.ForRead);
                                rb = x.Data;

                                trans.Commit();
                            }
                            return rb;
                        }
                        catch { return rb; }
                    }
                }
            }
            catch
            {
                return new ResultBuffer();
            }
        }
    }
}

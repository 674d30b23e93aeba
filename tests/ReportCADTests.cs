/*
 * Drives BaseClass, Command and FrmRow against in-memory drawings, each test first making a new
 * current drawing so that it has no ZLSZ record and only layer 0. The static constructor runs
 * Command.Initialize once, as the host does on loading. The tests fix the record format: 74 rows
 * of 8 text cells holding flag, colour mode, layer name, red, green, blue, linetype and line
 * weight.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

// The tests share BaseClass's static state and the open windows.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportCAD.Tests
{
    public class ReportCADTests
    {
        static int drawings;

        // As the host does when it loads the plug-in.
        static ReportCADTests() => new Command().Initialize();

        /// <summary>Adds a drawing and makes it current, as the host's NEW does.</summary>
        static Database NewDrawing() => Application.DocumentManager.Add("Test" + ++drawings).Database;

        /// <summary>Saves the cells as the drawing's ZLSZ record, padded with empty cells to length values.</summary>
        static void Save(int length, params string[] cells)
        {
            BaseClass.GetNamedDictionary("ZLSZ");
            // Concat then Take pads or cuts to length: Save(592, eight cells) gives those eight
            // followed by 584 empty strings.
            BaseClass.AddXrecordinDictionary("ZLSZ", new ResultBuffer(cells.Concat(Enumerable.Repeat("", length)).Take(length)
                .Select(cell => new TypedValue((int)DxfCode.Text, cell)).ToArray()));
        }

        static LayerTable Layers(Database db) => (LayerTable)db.LayerTableId.GetObject(OpenMode.ForRead);

        /// <summary>
        /// Has is checked first because the table's indexer throws KeyNotFoundException for an
        /// unknown name; a missing layer gives null.
        /// </summary>
        static LayerTableRecord Layer(Database db, string name) =>
            Layers(db).Has(name) ? (LayerTableRecord)Layers(db)[name].GetObject(OpenMode.ForRead) : null;

        static string Linetype(LayerTableRecord layer) =>
            ((LinetypeTableRecord)layer.LinetypeObjectId.GetObject(OpenMode.ForRead)).Name;

        static FrmRow OpenDialog()
        {
            new Command().ReportCcx();
            // Single needs exactly one open FrmRow, which is why each test closes its dialog
            // before opening another.
            return System.Windows.Forms.Application.OpenForms.OfType<FrmRow>().Single();
        }

        [Fact]
        public void CreateFireLayersAddsTheMissingLayersOfTheRecord()
        {
            Database db = NewDrawing();
            ((LinetypeTable)db.LinetypeTableId.GetObject(OpenMode.ForWrite)).Add(new LinetypeTableRecord { Name = "DASHED" });
            // The rows are RGB with an existing linetype, index colour with an unknown linetype
            // and weight, another flag, and the existing layer 0; the other 70 rows are empty.
            Save(592,
                "消防文字", "0", "FireText", "10", "20", "30", "DASHED", "25",
                "消防填充", "1", "FireHatch", "250", "5", "5", "HIDDEN", "33",
                "其他", "0", "Other", "10", "20", "30", "DASHED", "25",
                "消防文字", "0", "0", "10", "20", "30", "DASHED", "25");

            Assert.True(BaseClass.CreateFireLayers());
            LayerTableRecord text = Layer(db, "FireText");
            Assert.Equal("10,20,30", text.Color.ToString());
            Assert.Equal("DASHED", Linetype(text));
            Assert.Equal(LineWeight.LineWeight025, text.LineWeight);
            LayerTableRecord hatch = Layer(db, "FireHatch");
            // Index 1 is the standard colour nearest 250,5,5: its squared distance from 255,0,0 is
            // 25 + 25 + 25 = 75.
            Assert.Equal("index 1", hatch.Color.ToString());
            // HIDDEN is not in this drawing and 33 is no LineWeight value, so the defaults stay.
            Assert.Equal("Continuous", Linetype(hatch));
            Assert.Equal(LineWeight.ByLineWeightDefault, hatch.LineWeight);
            Assert.Null(Layer(db, "Other"));
            // Layer 0 already exists and keeps its index 7 rather than the row's colour.
            Assert.Equal("index 7", Layer(db, "0").Color.ToString());
        }

        [Fact]
        public void CreateFireLayersFailsWithoutARecordOnAShortOneAndOnABadFlag()
        {
            Database db = NewDrawing();
            Assert.False(BaseClass.CreateFireLayers());
            Assert.Single(Layers(db));

            // 584 cells, one row short of 592, is rejected.
            Save(73 * 8);
            Assert.False(BaseClass.CreateFireLayers());

            Save(592,
                "消防文字", "0", "Kept", "10", "20", "30", "Continuous", "25",
                "消防填充", "x", "Lost", "10", "20", "30", "Continuous", "25");
            // Colour mode x fails the call, yet row 0's layer stays, because the stub's
            // transactions never roll back.
            Assert.False(BaseClass.CreateFireLayers());
            Assert.NotNull(Layer(db, "Kept"));
            Assert.Null(Layer(db, "Lost"));
        }

        [Fact]
        public void XrecordNeedsItsDictionaryAndIsReplacedBySavingAgain()
        {
            NewDrawing();
            ResultBuffer first = new ResultBuffer(new TypedValue((int)DxfCode.Text, "first"));
            // Without the dictionary nothing is stored and ObjectId.Null comes back.
            Assert.Equal(ObjectId.Null, BaseClass.AddXrecordinDictionary("ZLSZ", first));
            Assert.Empty(BaseClass.GetXrecordinDictionary("ZLSZ").AsArray());

            ObjectId dictionary = BaseClass.GetNamedDictionary("ZLSZ");
            // A second call returns the same dictionary, and AddXrecordinDictionary returns the
            // dictionary's id.
            Assert.Equal(dictionary, BaseClass.GetNamedDictionary("ZLSZ"));
            Assert.Equal(dictionary, BaseClass.AddXrecordinDictionary("ZLSZ", first));
            BaseClass.AddXrecordinDictionary("ZLSZ", new ResultBuffer(new TypedValue((int)DxfCode.Text, "second")));
            Assert.Equal("second", BaseClass.GetXrecordinDictionary("ZLSZ").AsArray().Single().Value);
        }

        [Fact]
        public void DialogSavesItsRowsShowsThemAgainAndCreatesTheLayers()
        {
            Database db = NewDrawing();
            string[] row = { "消防文字", "0", "FireText", "10", "20", "30", "Continuous", "30" };
            FrmRow form = OpenDialog();
            // Only row 5 is filled; Save writes the other 73 rows as empty strings.
            for (int c = 0; c < 8; c++) form.dgvRows.Rows[5].Cells[c].Value = row[c];
            form.btnSave.PerformClick();
            form.Close();

            form = OpenDialog();
            Assert.Equal(74, form.dgvRows.Rows.Count);
            Assert.Equal(row, Enumerable.Range(0, 8).Select(c => (string)form.dgvRows.Rows[5].Cells[c].Value));
            form.btnCreate.PerformClick();
            form.Close();
            Assert.Equal(LineWeight.LineWeight030, Layer(db, "FireText").LineWeight);
        }

        [Fact]
        public void DialogReportsFailureInADrawingWithNothingSaved()
        {
            Database db = NewDrawing();
            FrmRow form = OpenDialog();
            // Editor messages also go to standard output, so swapping Console.Out captures them;
            // finally restores it even if the click throws.
            TextWriter stdout = Console.Out;
            StringWriter history = new StringWriter();
            Console.SetOut(history);
            try { form.btnCreate.PerformClick(); }
            finally { Console.SetOut(stdout); }
            form.Close();
            Assert.Contains("失败", history.ToString());
            Assert.Single(Layers(db));
        }

        [Fact]
        public void ANewCurrentDrawingTakesTheReadsAndWrites()
        {
            Database first = NewDrawing();
            Save(592, "消防文字", "0", "FirstOnly", "10", "20", "30", "Continuous", "25");
            Database second = NewDrawing();
            // Making a drawing current retargets BaseClass.db, so the first drawing's record is
            // not seen.
            Assert.Same(second, BaseClass.db);
            Assert.False(BaseClass.CreateFireLayers());

            Save(592, "消防文字", "0", "SecondOnly", "10", "20", "30", "Continuous", "25");
            Assert.True(BaseClass.CreateFireLayers());
            Assert.NotNull(Layer(second, "SecondOnly"));
            Assert.Null(Layer(first, "SecondOnly"));
            Assert.Null(Layer(first, "FirstOnly"));
        }

        [Fact]
        public void AddAndRemoveEventsPointBaseClassBackAtTheWorkingDatabase()
        {
            Database other = NewDrawing();
            NewDrawing();
            foreach (Action command in new Action[] { new Command().AddEvents1, new Command().RemoveEvents1 })
            {
                // db is set to a drawing that is not current before each command, so the assertion
                // shows that the command itself resets it.
                BaseClass.db = other;
                command();
                Assert.Same(HostApplicationServices.WorkingDatabase, BaseClass.db);
            }
        }
    }
}

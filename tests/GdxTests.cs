/*
 * xUnit tests of GamsSupport's GDX writing, reading and importing, mostly through Python models
 * put into the task pane's editor and run by a click on the Solve button. The constructor runs
 * afresh for each test. It starts the add-in, adds a workbook, shows the task pane, fills the
 * sheet and defines sheet-level names for the data items. Each test then checks the text in the
 * output box, the cells written back, or the sheet that ImportGDX adds. Some tests also call
 * OpenGDX, ImportGDX and CloseGDX directly, in that order and on file index 0.
 */
using System.IO;
using System.Linq;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio.Tests
{
    /// <summary>
    /// GDX files through GamsSupport, on a sheet with a list "cities" (A1:A3), a dictionary "demand"
    /// (B1:B3) keyed by the cities, a two-column list "arcs" (C1:D2), a dictionary "cost" (E1:E2)
    /// keyed by the arcs and a single cell "total" (G1).
    /// </summary>
    public class GdxTests
    {
        ThisAddIn _addIn;
        Excel.Workbook _workbook;
        Excel.Worksheet _sheet;
        SolverStudioRibbon _ribbon;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own temporary folder and
        /// an empty path there. The brackets in the file name reappear as underscores in the sheet
        /// name that the import test expects.
        /// </summary>
        string _path = Path.Combine(AddInFixture.TempDir(), "trip[1].gdx");

        public GdxTests()
        {
            Excel.Application app;
            _addIn = AddInFixture.Start(out app);
            _ribbon = (SolverStudioRibbon)_addIn.GetRibbons()[0];
            _workbook = app.Workbooks.Add();
            _sheet = (Excel.Worksheet)_workbook.ActiveSheet;
            // This shows the task pane, whose editor and output boxes Solve and Output reach
            // through ActiveTaskPaneControl.
            _ribbon.ToggleBtnShowTaskPane.PerformClick();
            // Row 3 is empty from column C on, so arcs and cost have two entries each, while
            // cities and demand have three.
            _sheet.get_Range("A1:E3").Value2 = new object[,] { { "a", 10.0, "a", "b", 1.5 }, { "b", 20.0, "b", "c", 2.5 }, { "c", 30.0, null, null, null } };
            _sheet.get_Range("G1").Value2 = 7.0;
            // The ".rowindex" names give the key cells of demand and cost. Cost's keys span two
            // columns, so they are pairs such as ('b', 'c').
            string[,] names = { { "cities", "$A$1:$A$3" }, { "demand", "$B$1:$B$3" }, { "demand.rowindex", "$A$1:$A$3" }, { "arcs", "$C$1:$D$2" },
                { "cost", "$E$1:$E$2" }, { "cost.rowindex", "$C$1:$D$2" }, { "total", "$G$1" } };
            for (int i = 0; i < names.GetLength(0); i++)
            {
                // The "=Sheet1!" prefix makes each name refer to this sheet's cells.
                _sheet.Names.Add(names[i, 0], "=Sheet1!" + names[i, 1]);
            }
        }

        object[] Cells(Excel.Worksheet sheet, string address)
        {
            // Value2 of a block is a 2-D array, and Cast flattens it row by row, so a one-column
            // range gives its cells from top to bottom.
            return ((object[,])sheet.get_Range(address).Value2).Cast<object>().ToArray();
        }

        string Output
        {
            get { return _addIn.ActiveTaskPaneControl.OutputTextBox.Text; }
        }

        /// <summary>Runs the model on the active sheet as Solve does.</summary>
        void Solve(string model)
        {
            _addIn.ActiveTaskPaneControl.EditorTextBox.Text = model;
            // Dialogs must be created on this thread before the click, so that its timer can close
            // any message box that Solve shows.
            using (new Dialogs())
            {
                _ribbon.BtnSolve.PerformClick();
            }
        }

        /// <summary>A model writing the sets and then the parameters named to the GDX file, as GAMS models do.</summary>
        string WriteModel(string sets, string parameters)
        {
            // The sets and parameters arguments are Python tuple texts. A single item needs a
            // trailing comma ("'cities',"), and "" makes the loop run zero times.
            return "from SolverStudio import GamsSupport\nGamsSupport.OpenGDX(r'" + _path + "', False)\n" +
                "for s in (" + sets + "):\n    GamsSupport.WriteSet(0, s, DataItems)\n" +
                "for p in (" + parameters + "):\n    GamsSupport.WriteParam(0, p, DataItems)\nGamsSupport.CloseGDX(0)\n";
        }

        /// <summary>A model reading the level of each parameter named from the GDX file into its data item.</summary>
        string ReadModel(string parameters)
        {
            // The third argument 0 reads the level. The test of failing reads passes 1 for a
            // parameter and expects a "no matching marginal value" error.
            return "GamsSupport.OpenGDX(r'" + _path + "')\n" +
                "for p in (" + parameters + "):\n    GamsSupport.ReadGDXSymbol(0, p, 0, DataItems)\nGamsSupport.CloseGDX(0)\n";
        }

        [Fact]
        public void PythonModelWritesItsDataItemsToAGdxFileAndReadsParametersBackIntoTheirCells()
        {
            // The model zeroes the three items after writing them, so printing 10.0 2.5 7.0 shows
            // that the values came back from the file.
            Solve(WriteModel("'cities', 'arcs'", "'demand', 'cost', 'total'") + "demand['a'] = cost['b', 'c'] = total = 0\n" +
                ReadModel("'demand', 'cost', 'total'") + "print('read', demand['a'], cost['b', 'c'], total)\n");

            Assert.Contains("read 10.0 2.5 7.0", Output);
            // The values read are also written back to the cells: 10, 20 and 30 in B1:B3, 1.5 and
            // 2.5 in E1:E2, and 7 in G1.
            Assert.Equal(new object[] { 10.0, 20.0, 30.0, 1.5, 2.5, 7.0 }, Cells(_sheet, "B1:B3").Concat(Cells(_sheet, "E1:E2")).Concat(new[] { _sheet.get_Range("G1").Value2 }));
        }

        [Fact]
        public void ImportGdxAddsASheetNamedAfterTheFileWhoseNamesMakeTheSymbolsDataItemsAgain()
        {
            Solve(WriteModel("'cities', 'arcs'", "'demand', 'cost', 'total'"));
            // The sheet is given the name that the import derives from "trip's[1].gdx", so the
            // imported sheet must take the suffix " (1)".
            _sheet.Name = "trip's_1_";
            string path = Path.Combine(AddInFixture.TempDir(), "trip's[1].gdx");
            File.Copy(_path, path, true);

            GamsSupport.OpenGDX(path);
            GamsSupport.ImportGDX(0, path, false, false);
            GamsSupport.CloseGDX(0);

            Excel.Worksheet imported = (Excel.Worksheet)_workbook.ActiveSheet;
            Assert.Equal("trip's_1_ (1)", imported.Name);
            // Each set gets a header row, then its items, then a blank row. The first pair of arcs
            // starts at A7.
            Assert.Equal(new object[] { "cities", "a", "b", "c", null, "arcs", "a" }, Cells(imported, "A1:A7"));
            Assert.Contains("## Added : 2 sets to the Data Items Editor.\r\n## Added : 3 parameters", Output);
            // The imported sheet is now active, and its names make the symbols data items again.
            // So a model run there sees the sets as lists of strings and tuples and the parameters
            // as dictionaries.
            Solve("print(cities, arcs, demand['b'], cost['b', 'c'], total)");
            Assert.Contains("['a', 'b', 'c'] [('a', 'b'), ('b', 'c')] 20.0 2.5 7.0", Output);
        }

        [Fact]
        public void SetsOfOneNumberOrOfNoItemsAreWrittenAndWritesOrReadsThatFailAreReported()
        {
            // A text in demand's data makes WriteParam refuse demand.
            _sheet.get_Range("B3").Value2 = "n/a";
            // The attempt helper prints each refusal instead of stopping the model. 'none' is an
            // empty list and 'mixed' holds a pair and a single string, so only 'mixed' should be
            // refused among the sets.
            Solve("from SolverStudio import GamsSupport\n" +
                "def attempt(method, name, *args):\n    try:\n        method(0, name, *args)\n    except Exception as e:\n        print('refused', name, e)\n" +
                "DataItems.Lists['none'] = []\nDataItems.Lists['mixed'] = [('a', 'b'), 'c']\nGamsSupport.OpenGDX(r'" + _path + "', False)\n" +
                "for s in ('total', 'none', 'mixed'):\n    attempt(GamsSupport.WriteSet, s, DataItems)\n" +
                "attempt(GamsSupport.WriteParam, 'demand', DataItems)\nGamsSupport.CloseGDX(0)\n" +
                "GamsSupport.OpenGDX(r'" + _path + "')\nattempt(GamsSupport.ReadGDXSymbol, 'total', 1, DataItems)\nGamsSupport.CloseGDX(0)\n");

            Assert.Contains("refused mixed", Output);
            Assert.Contains("refused demand", Output);
            Assert.Contains("refused total SolverStudio Error: There is no matching marginal value", Output);
            GamsSupport.OpenGDX(_path);
            GamsSupport.ImportGDX(0, _path, false, false);
            GamsSupport.CloseGDX(0);
            // The number 7.0 comes back from the file as the set element "7", and the empty set as
            // a header with nothing under it. Mixed and demand are absent.
            Assert.Equal(new object[] { "total", "7", null, "none", null }, Cells((Excel.Worksheet)_workbook.ActiveSheet, "A1:A5"));
        }

        [Fact]
        public void OpeningAFileThatIsMissingOrNotAGdxFileReportsWhy()
        {
            string junk = Path.Combine(AddInFixture.TempDir(), "junk.gdx");
            File.WriteAllText(junk, "not xml");

            // Nothing has been written to _path in this test yet, so that file is missing.
            Assert.Contains("File not found", Assert.Throws<DataItemRuntimeException>(() => GamsSupport.OpenGDX(_path)).Message);
            Assert.Contains("not a GDX file or cannot be read\nFile: " + junk, Assert.Throws<DataItemRuntimeException>(() => GamsSupport.OpenGDX(junk)).Message);
        }

        [Fact]
        public void ReadingASymbolThatIsNotInTheFileLeavesTheItemAsItWas()
        {
            // "'cities'," writes a single set and "" no parameters. The file then lacks demand, so
            // demand['a'] keeps its sheet value 10.0.
            Solve(WriteModel("'cities',", "") + ReadModel("'demand',") + "print('read', demand['a'])\n");

            Assert.Contains("read 10.0", Output);
        }
    }
}

/*
 * Runs Python models, either through the ribbon's Solve or straight through the Python language,
 * against named ranges built in the constructor. It checks what the models print to the pane's
 * output box and what they write back into cells. Dotted names such as .rowindex, .colindex and
 * .dirn attach an index or direction to the data item they extend. Setup ends by marking the
 * workbook saved, so Saved turning false shows that something was written. Later tests also use
 * IndexedExcelRange and RangeMgr directly.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio.Tests
{
    /// <summary>
    /// Running a Python model against the sheet's data items: a single cell "cost" (A1), a list
    /// "items" (B1:B3), a dictionary "demand" (E1:E3) keyed by its row index D1:D3, and a block
    /// "flow" (H2:I3) keyed by its row index G2:G3 and column index H1:I1, named as
    /// GamsSupport.CopyData names them.
    /// </summary>
    public class PythonTests
    {
        ThisAddIn _addIn;
        Excel.Application _app;
        Excel.Workbook _workbook;
        Excel.Worksheet _sheet;
        SolverStudioRibbon _ribbon;

        public PythonTests()
        {
            _addIn = AddInFixture.Start(out _app);
            _ribbon = (SolverStudioRibbon)_addIn.GetRibbons()[0];
            _workbook = _app.Workbooks.Add();
            _sheet = (Excel.Worksheet)_workbook.ActiveSheet;
            // The click creates the workbook's manager and pane, which Output and Solve read.
            _ribbon.ToggleBtnShowTaskPane.PerformClick();
            Set("A1", 5.0);
            // A 2-D object array fills the range row by row, so B1:B3 takes a 3-by-1 array.
            Set("B1:B3", new object[,] { { 1.0 }, { 2.0 }, { 3.0 } });
            Set("D1:E3", new object[,] { { "a", 10.0 }, { "b", 20.0 }, { "c", 30.0 } });
            // G1 stays empty as the corner above the row index and left of the column index.
            Set("G1:I3", new object[,] { { null, "x", "y" }, { 1.0, 11.0, 12.0 }, { 2.0, 21.0, 22.0 } });
            Name("cost", "=Sheet1!$A$1");
            Name("items", "=Sheet1!$B$1:$B$3");
            Name("demand", "=Sheet1!$E$1:$E$3");
            Name("demand.rowindex", "=Sheet1!$D$1:$D$3");
            Name("demand.rowindex.dirn", "=\"Row\"");
            Name("flow", "=Sheet1!$H$2:$I$3");
            Name("flow.rowindex", "=Sheet1!$G$2:$G$3");
            Name("flow.colindex", "=Sheet1!$H$1:$I$1");
            // The workbook is marked saved only after setup, so any later write turns Saved false.
            _workbook.Saved = true;
        }

        void Set(string address, object value)
        {
            // Value2 returns numbers as doubles, which is why the expected values are written as
            // 5.0, 7.0 and so on.
            _sheet.get_Range(address).Value2 = value;
        }

        object Get(string address)
        {
            return _sheet.get_Range(address).Value2;
        }

        void Name(string name, string refersTo)
        {
            _sheet.Names.Add(name, refersTo);
        }

        string Output
        {
            get { return _addIn.ActiveTaskPaneControl.OutputTextBox.Text; }
        }

        /// <summary>Runs the model as Solve does; returns the text of any message box.</summary>
        string Solve(string model, System.Func<Form, bool> filter = null)
        {
            // The model is typed into the active editor, so it becomes the text of the active
            // stored file that Solve runs.
            _addIn.ActiveTaskPaneControl.EditorTextBox.Text = model;
            using (Dialogs dialogs = new Dialogs(filter))
            {
                _ribbon.BtnSolve.PerformClick();
                return dialogs.All;
            }
        }

        /// <summary>Runs the model through the language alone, which leaves Saved as the writes leave it.</summary>
        void RunPython(string model)
        {
            // This StoredFile is not attached to the workbook, and the data items are read from
            // _sheet.
            _addIn.LanguageMgr.Languages["Python"].RunModel(_sheet, new StoredFile { FileText = model });
        }

        [Fact]
        public void SolveRunsThePythonModelAgainstTheDataItemsAndWritesBackWhatItAssigned()
        {
            // The Solvers folder beside the add-in goes on PATH for the run
            string path = System.Environment.GetEnvironmentVariable("PATH");
            // PATH is narrowed to folders without glpsol, so the call only succeeds if the run
            // adds the Solvers folder. The old value is restored afterwards.
            System.Environment.SetEnvironmentVariable("PATH", "/usr/bin:/bin");
            // The model prints 5.0, [1.0, 2.0, 3.0], demand['b'] from E2 (20.0) and flow[2, 'x'],
            // which is row key 2 (G3) with column key 'x' (H1), so H3 = 21.0. It then assigns A1,
            // E2 and I2, which is row 1 with column 'y'.
            Solve("print(cost, items, demand['b'], flow[2, 'x'])\ncost = 7\ndemand['b'] = 25\nflow[1, 'y'] = 99\n" +
                "from System.Diagnostics import Process, ProcessStartInfo\n" +
                "print(Process.Start(ProcessStartInfo('glpsol.exe', '--version', UseShellExecute=False, RedirectStandardOutput=True)).StandardOutput.ReadLine())\n");
            System.Environment.SetEnvironmentVariable("PATH", path);

            Assert.Contains("5.0 [1.0, 2.0, 3.0] 20.0 21.0", Output);
            Assert.Contains("GLPSOL--GLPK LP/MIP Solver", Output);
            Assert.Equal(7.0, Get("A1"));
            Assert.Equal(25.0, Get("E2"));
            Assert.Equal(99.0, Get("I2"));
            // H2 was never assigned, so it keeps 11.0.
            Assert.Equal(11.0, Get("H2"));
            Assert.False(_workbook.Saved);
        }

        [Fact]
        public void AssigningTheValuesCellsAlreadyHoldWritesNothing()
        {
            // Every assignment repeats what the cells already hold, including 22.0 for H3 and a
            // dictionary equal to the current one. Nothing is written, so Saved stays true.
            RunPython("cost = 5\ndemand['a'] = 10\nflow[2, 'y'] = 22.0\ndemand = {'a': 10, 'b': 20, 'c': 30}\n");

            Assert.True(_workbook.Saved);
        }

        [Fact]
        public void NamesThatAreNotPythonNamesAreReachedEscapedAndModelsCanUseDataItemsAndTheAddInsClasses()
        {
            Set("K1", 1.0);
            Set("K2", 2.0);
            // This is a workbook-level name containing a dot, which the model reads as a_00_b.
            _workbook.Names.Add("a.b", "=Sheet1!$K$1");
            // yield is a Python keyword, and the model reaches it as _001.
            Name("yield", "=Sheet1!$K$2");

            // DataItems gives access by escaped or original name, and assigning through it writes
            // K2.
            string m = Solve("from SolverStudio import GamsSupport\nprint(a_00_b, _001, DataItems['demand']['c'], GamsSupport.__name__)\nDataItems['_001'] = 4\n");

            // An empty string means no message box was shown.
            Assert.Equal("", m);
            Assert.Contains("1.0 2.0 30.0 GamsSupport", Output);
            Assert.Equal(4.0, Get("K2"));
        }

        [Fact]
        public void ListsAreReadOnlyAndDictionariesKeepTheirKeysAndTakeOnlyCellValues()
        {
            string[] attempts = { "items[0] = 9", "items = [9]", "demand['z'] = 1", "demand['a'] = [1]", "print(demand['q'])", "demand = {'a': 1}" };
            // Each attempt runs in its own try block and prints "refused" with the error, so every
            // refusal is recorded and the run continues. The last line looks flow up with the key
            // 1.0 in place of 1 and writes 11 + 1 to H2.
            Solve(string.Concat(attempts.Select(a => "try:\n    " + a + "\nexcept Exception as e:\n    print('refused', e)\n"))
                + "flow[1, 'x'] = flow[1.0, 'x'] + 1\n");

            Assert.Contains("refused SolverStudio Error: The items is read-only", Output);
            Assert.Contains("refused SolverStudio Error: Data Item 'items' is a list", Output);
            Assert.Contains("refused SolverStudio Error: Creating a new key 'z'", Output);
            Assert.Contains("refused SolverStudio Error: Assigning the value", Output);
            Assert.Contains("refused SolverStudio Error: There is no entry with index 'q'", Output);
            Assert.Contains("refused SolverStudio Error: Data Item 'demand' is a dictionary with 3 items", Output);
            Assert.Equal(1.0, Get("B1"));
            Assert.Equal(10.0, Get("E1"));
            Assert.Equal(12.0, Get("H2"));
        }

        [Fact]
        public void RowsOfSeveralCellsAreTuplesAsListItemsKeysAndValues()
        {
            // K:L hold the pairs ('p', 1) and ('q', 2), and M:N hold the value rows (3, 4) and (5,
            // 6).
            Set("K1:N2", new object[,] { { "p", 1.0, 3.0, 4.0 }, { "q", 2.0, 5.0, 6.0 } });
            Name("pairs", "=Sheet1!$K$1:$L$2");
            Name("pairs.dirn", "=\"Row\"");
            Name("var", "=Sheet1!$M$1:$N$2");
            // var's row index is two cells wide, so its keys are tuples such as ('q', 2) and each
            // value is a two-cell row.
            Name("var.rowindex", "=Sheet1!$K$1:$L$2");
            Name("var.rowindex.dirn", "=\"Row\"");

            // var['q', 2] reads (5.0, 6.0), and (7, 8) fills M1:N1. A one-element tuple for a
            // two-cell row is refused.
            Solve("print(pairs, var['q', 2])\nvar['p', 1] = (7, 8)\ntry:\n    var['q', 2] = (1,)\nexcept Exception as e:\n    print('refused', e)\n");

            Assert.Contains("[('p', 1.0), ('q', 2.0)] (5.0, 6.0)", Output);
            Assert.Contains("refused SolverStudio Error: Assigning the value '(1,)'", Output);
            // Cast on a 2-D array enumerates row by row, giving M1, N1, M2, N2.
            Assert.Equal(new object[] { 7.0, 8.0, 5.0, 6.0 }, ((object[,])Get("M1:N2")).Cast<object>());
        }

        [Fact]
        public void APythonErrorIsShownAndWhatWasAssignedBeforeItIsWrittenBack()
        {
            // The division by zero comes after two assignments. The error is printed, yet A1 and
            // E3 still receive 8 and 33.
            Solve("cost = 8\ndemand['c'] = 33\nprint('before')\n1/0\n");

            Assert.Contains("before", Output);
            Assert.Contains("ZeroDivisionError", Output);
            Assert.Equal(8.0, Get("A1"));
            Assert.Equal(33.0, Get("E3"));
        }

        [Fact]
        public void CancelStopsTheRunAndWritesBackWhatWasAssigned()
        {
            // The filter sees each form that is shown. Once the runner dialog is up and the output
            // contains "looping", it clicks the dialog's only button to cancel.
            Solve("demand['a'] = 1\nprint('looping')\nwhile True:\n    pass\n", form =>
            {
                if (form is PythonRunnerDlg && Output.Contains("looping"))
                    form.Controls.OfType<Button>().Single().PerformClick();
                return false;
            });

            Assert.Equal(1.0, Get("E1"));
            // The add-in's runner dialog field is cleared once the run is cancelled.
            Assert.Null(_addIn._pythonRunnerDlg);
        }

        [Theory]
        [InlineData("G2:G4", "The row index $G$2:$G$4 for the data item 'flow' has 3 values")]
        [InlineData("D1:D2", "The index $D$1:$D$2 for the data item 'demand' has 2 values")]
        [InlineData("D2", "The data item 'demand' contains multiple occurences of the index 'c'")]
        [InlineData("G3", "The cell $H$3 in the data item 'flow' is not empty, but is missing a row or column index value")]
        [InlineData("D3", "The data item 'demand' contains some values with empty index values")]
        public void ADataItemThatCannotBeBuiltStopsTheRunWithItsMessage(string change, string message)
        {
            // A change with a colon points an index name at a range of the wrong size: G2:G4 gives
            // 3 values for flow's 2 rows, and D1:D2 gives 2 for demand's 3. Otherwise one cell
            // changes: D2 becomes "c", duplicating D3, or G3 or D3 is emptied.
            if (change.Contains(":"))
                Name(change.StartsWith("G") ? "flow.rowindex" : "demand.rowindex", "=Sheet1!" + change);
            else
                Set(change, change == "D2" ? "c" : null);

            Solve("print('model ran')");

            Assert.Contains("SolverStudio Error: " + message, Output);
            // The data items are built before the model runs, so a failure leaves the model's
            // print unexecuted.
            Assert.DoesNotContain("model ran", Output);
        }

        [Fact]
        public void ALanguageLanguageMgrLacksIsNotRun()
        {
            // LanguageMgr has no Julia, so Solve must report an error and A1 keeps 5.0.
            WorkBookMgr.ActiveWorkBookMgr.ActiveStoredFile.LanguageName = "Julia";

            string messages = Solve("cost = 1");

            Assert.StartsWith("SolverStudio Error", messages);
            Assert.Equal(5.0, Get("A1"));
        }

        [Fact]
        public void IndexedExcelRangeReadsAndWritesCellsByLabelAndByPosition()
        {
            Name("demand.index", "=Sheet1!$D$1:$D$3");
            Name("demand.index2", "=Sheet1!$D$1:$D$3");
            // Both index names cover the same D cells. The range is read by label or by 1-based
            // row and column.
            IndexedExcelRange range = new IndexedExcelRange(_sheet, "demand");

            range["b"] = 4.0;
            // Row 3, column 1 is E3, the cell labelled "c".
            range[3, 1] = 6.0;

            Assert.Equal(10.0, range["a"]);
            Assert.Equal(4.0, range[2, 1]);
            Assert.Equal(6.0, range["c"]);
            // Enumerating the range yields its labels in row order.
            Assert.Equal(new[] { "a", "b", "c" }, range.Cast<string>());
            // Labels that are numbers, and no second index
            Name("flow.index", "=Sheet1!$G$2:$G$3");
            // The label "2" finds flow's second row, so the value is H3 = 21.0.
            Assert.Equal(21.0, new IndexedExcelRange(_sheet, "flow")["2"]);
        }

        [Fact]
        public void ARangeAskedToBeHeldAfterAnUnheldRequestIsWrittenBack()
        {
            // InitManager starts a fresh cache before the two requests.
            RangeMgr.InitManager();
            Excel.Range range = _sheet.get_Range("A1");
            CachedRange unheld = RangeMgr.GetCachedRange(range, false);

            // The second request for the same range asks for it to be held, and its write must
            // still reach the cell on WriteBackAll.
            RangeMgr.GetCachedRange(range, true)[1, 1] = 6.0;
            RangeMgr.WriteBackAll();

            Assert.Equal(6.0, Get("A1"));
            // This keeps the unheld range object alive until here, so it cannot be collected
            // before the held request is made.
            System.GC.KeepAlive(unheld);
        }
    }
}

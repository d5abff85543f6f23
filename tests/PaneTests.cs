/*
 * Drives the add-in's model pane through an Excel application started by AddInFixture, clicking
 * the ribbon's Show Model toggle and the pane's tool strip, then checking pane visibility, editor
 * contents and the custom XML part that holds the models. The helpers read the active pane's
 * editor and the toggle on every access, so they follow whichever workbook or sheet is active at
 * that moment. WorkbookWithModels is the usual setup: it adds a workbook, clicks the toggle once
 * and types one model per sheet. Later tests save, reopen and switch sheets to check that each
 * model persists and follows its sheet.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ScintillaNET;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio.Tests
{
    /// <summary>
    /// The model pane: one model per sheet, its language, Run, and the models kept in the
    /// workbook's custom XML part.
    /// </summary>
    public class PaneTests
    {
        ThisAddIn _addIn;
        Excel.Application _app;
        SolverStudioRibbon _ribbon;

        public PaneTests()
        {
            // xUnit builds a new instance for every test, so each test starts the add-in afresh
            // and shares no fields with other tests.
            _addIn = AddInFixture.Start(out _app);
            // The cast expects the first ribbon the add-in returns to be SolverStudioRibbon, and
            // every toggle and Solve click goes through it.
            _ribbon = (SolverStudioRibbon)_addIn.GetRibbons()[0];
        }

        Scintilla Editor
        {
            // This is read on every access because the active task pane control changes when
            // another workbook becomes active.
            get { return _addIn.ActiveTaskPaneControl.EditorTextBox; }
        }

        Microsoft.Office.Tools.Ribbon.RibbonToggleButton Toggle
        {
            get { return _ribbon.ToggleBtnShowTaskPane; }
        }

        string PartXML(Excel.Workbook workbook)
        {
            // SelectByNamespace returns a 1-based collection, so [1] takes the first part in the
            // add-in's namespace.
            return workbook.CustomXMLParts.SelectByNamespace(_addIn.XMLNameSpace)[1].XML;
        }

        /// <summary>A new workbook with its pane shown and a model typed into each of its sheets.</summary>
        Excel.Workbook WorkbookWithModels(params string[] models)
        {
            Excel.Workbook workbook = _app.Workbooks.Add();
            // A single click after Add shows the new workbook's pane, so Editor below refers to
            // this workbook's editor.
            Toggle.PerformClick();
            for (int i = 0; i < models.Length; i++)
            {
                // The loop relies on Worksheets.Add making the new sheet active, so each later
                // model lands on its own sheet. With no models, the workbook keeps its default
                // sheets and the editor stays empty.
                if (i > 0)
                    workbook.Worksheets.Add();
                // Setting Text writes to the model of the active sheet.
                Editor.Text = models[i];
            }
            return workbook;
        }

        [Fact]
        public void ShowModelAlwaysFlipsThePaneOfTheActiveWorkbook()
        {
            // Opened with its model pane shown
            Excel.Workbook example = _app.Workbooks.Open(Path.Combine(_addIn.BasePath, "..", "Examples", "Example.xml"));
            Assert.True(_addIn.ActiveTaskPane.Visible);
            Toggle.PerformClick();
            Assert.False(_addIn.ActiveTaskPane.Visible);

            // Shown, then closed with its X
            Toggle.PerformClick();
            // Closing with the X is simulated by setting Visible directly, which bypasses the
            // toggle. The next click must still show the pane, so the toggle has to act on the
            // pane's real visibility.
            _addIn.ActiveTaskPane.Visible = false;
            Toggle.PerformClick();
            Assert.True(_addIn.ActiveTaskPane.Visible);

            // A new workbook while the button is pressed
            Excel.Workbook book = _app.Workbooks.Add();
            // The button is still pressed from the other workbook, yet the click for the new
            // workbook must show that workbook's pane.
            Toggle.PerformClick();
            Assert.True(_addIn.ActiveTaskPane.Visible);

            // Switching between a workbook whose pane is hidden and one whose pane is shown
            Toggle.PerformClick();
            _app.ActivateWorkbook(example);
            Toggle.PerformClick();
            Assert.False(_addIn.ActiveTaskPane.Visible);
            _app.ActivateWorkbook(book);
            Toggle.PerformClick();
            Assert.True(_addIn.ActiveTaskPane.Visible);
        }

        [Fact]
        public void ShowModelHidesThePaneAgainButDoesNothingWhileACellIsEditedOrForAnAddIn()
        {
            // The helper's own click shows the pane, so the next click hides it again.
            WorkbookWithModels();
            Toggle.PerformClick();
            Assert.False(_addIn.ActiveTaskPane.Visible);

            // While a cell is being edited, a click must leave the toggle unchecked and the pane
            // hidden.
            _app.CellEditMode = true;
            Toggle.PerformClick();
            Assert.False(Toggle.Checked);
            Assert.False(_addIn.ActiveTaskPane.Visible);
            _app.CellEditMode = false;

            string path = Path.Combine(AddInFixture.TempDir(), "tools.xla");
            // This is a minimal workbook file marked as an add-in. Opening it and clicking must
            // leave the toggle unchecked and create no manager for it.
            File.WriteAllText(path, "<Workbook IsAddin=\"true\"><Worksheet Name=\"Sheet1\" /></Workbook>");
            Excel.Workbook addInBook = _app.Workbooks.Open(path);
            Toggle.PerformClick();
            Assert.False(Toggle.Checked);
            Assert.False(_addIn._workBookMgrs.ContainsKey(addInBook));
        }

        [Fact]
        public void EachSheetShowsItsOwnModelTextCaretAndFirstLineAndAChartGreysThePaneOut()
        {
            // The model is eighty lines, from "x0 = 0" to "x79 = 79", so the caret can sit far
            // below the first line the view is reset to.
            string model = string.Join("\n", Enumerable.Range(0, 80).Select(i => "x" + i + " = " + i));
            using (ExcelHost.HostForm window = new ExcelHost.HostForm(_app))
            {
                // The pane sits in a host window that is shown before the workbook is made, so the
                // point-based line lookup below reads a laid-out editor.
                window.ShowAddIn(_addIn);
                window.Show();
                Excel.Workbook workbook = WorkbookWithModels(model, "x = 5");
                Excel.Worksheet first = (Excel.Worksheet)workbook.Worksheets[1], second = (Excel.Worksheet)workbook.Worksheets[2];
                // This is read before first.Activate(), while the active stored file is still the
                // second sheet's, which holds "x = 5".
                StoredFile secondModel = _addIn.ActiveWorkBookMgr.ActiveStoredFile;
                first.Activate();
                StoredFile firstModel = _addIn.ActiveWorkBookMgr.ActiveStoredFile;
                // The caret on line 61, the view scrolled back to the top
                int line61 = model.IndexOf("x61");
                // The anchor is two characters past the start of "x61" and the caret is at that
                // start, giving a backwards selection of "x6". That way a restore that swaps
                // anchor and position would be caught.
                firstModel.EditorSelectionStart = line61 + 2;
                firstModel.EditorSelectionEnd = line61;
                // The first visible line is set to 0 on its own, so the restored view must not
                // scroll to the caret.
                firstModel.EditorFirstVisibleLine = 0;

                second.Activate();
                Assert.Equal("x = 5", Editor.Text);
                Assert.Equal(0, Editor.Lines.FirstVisibleIndex);
                first.Activate();
                Assert.Equal(model, Editor.Text);
                // This maps the pixel at (1,1) to a line, checking which line is actually drawn at
                // the top and not only the stored FirstVisibleIndex.
                int topLine = Editor.GetLineFromCharIndex(Editor.GetCharIndexFromPosition(new System.Drawing.Point(1, 1)));
                Assert.Equal(new[] { line61 + 2, line61, 0, 0 }, new[] { Editor.Caret.Anchor, Editor.Caret.Position, Editor.Lines.FirstVisibleIndex, topLine });
                // Switching away must have kept the second sheet's text in its stored file.
                Assert.Equal("x = 5", secondModel.FileText);

                // A chart sheet is simulated by calling the activation handler with a new Chart.
                // Both the editor and the tool strip must be disabled, and activating a worksheet
                // enables them again.
                _addIn.ActiveWorkBookMgr.Workbook_SheetActivate(new Excel.Chart());
                Assert.False(Editor.Enabled);
                Assert.False(_addIn.ActiveTaskPaneControl.ToolStrip.Enabled);
                second.Activate();
                Assert.True(Editor.Enabled && _addIn.ActiveTaskPaneControl.ToolStrip.Enabled);
            }
        }

        [Fact]
        public void ASharedPaneShowsTheModelOfEachWorkbookItSwitchesTo()
        {
            // Excel before 2013 has one pane for every workbook
            typeof(ThisAddIn).GetField("_taskPaneIsShared", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_addIn, true);
            // The private flag is set by reflection before any workbook is made, so both workbooks
            // below use TaskPaneMgr.SharedTaskPane.
            Excel.Workbook one = WorkbookWithModels("one");
            // Only the first model gets a language. The second keeps the default, which is
            // expected to show as Python's display name.
            _addIn.ActiveWorkBookMgr.ActiveStoredFile.LanguageName = "AMPL";
            Excel.Workbook two = WorkbookWithModels("two");
            Assert.Same(TaskPaneMgr.SharedTaskPane, _addIn.ActiveTaskPane);

            _app.ActivateWorkbook(one);
            Assert.Equal("one", Editor.Text);
            // Tool strip item 1 is the language menu, and its text must follow the model being
            // shown.
            Assert.Equal("AMPL", _addIn.ActiveTaskPaneControl.ToolStrip.Items[1].Text);
            _app.ActivateWorkbook(two);
            Assert.Equal("two", Editor.Text);
            Assert.Equal(_addIn.LanguageMgr.Languages["Python"].DisplayName, _addIn.ActiveTaskPaneControl.ToolStrip.Items[1].Text);

            // Adding a workbook without a click must hide the shared pane rather than leave
            // another workbook's model on show.
            _app.Workbooks.Add();
            Assert.False(TaskPaneMgr.SharedTaskPane.Visible);
        }

        [Fact]
        public void TheLanguageMenuSetsTheModelsLanguage()
        {
            WorkbookWithModels("print(1)");
            StoredFile model = _addIn.ActiveWorkBookMgr.ActiveStoredFile;
            ToolStripMenuItem menu = (ToolStripMenuItem)_addIn.ActiveTaskPaneControl.ToolStrip.Items[1];
            // The menu holds one entry per language known to LanguageMgr.
            Assert.Equal(_addIn.LanguageMgr.Languages.Count, menu.DropDownItems.Count);
            model.LanguageName = "GMPL";
            // The name was set on the model directly, so the view is refreshed by hand before the
            // menu text is checked.
            _addIn.ActiveWorkBookMgr.RefreshTaskPaneView();
            Assert.Equal("GMPL", menu.Text);

            // Single throws unless exactly one entry carries Python's display name.
            ToolStripMenuItem python = menu.DropDownItems.Cast<ToolStripMenuItem>().Single(i => i.Text == _addIn.LanguageMgr.Languages["Python"].DisplayName);
            python.PerformClick();
            Assert.Equal("Python", model.LanguageName);
            Assert.Equal(python.Text, menu.Text);
            Assert.True(python.Checked);
        }

        [Fact]
        public void RunInThePaneAndSolveOnTheRibbonRunTheModel()
        {
            WorkbookWithModels("print(1)");
            // An unknown language makes each run end in an error dialog, so the counter checks
            // that the event fired, not that a solve completed.
            _addIn.ActiveWorkBookMgr.ActiveStoredFile.LanguageName = "NoSuchLanguage";
            int runs = 0;
            // RunModelClicked is expected to fire for the pane's Run button (tool strip item 0)
            // and for the ribbon's Solve, giving two runs from two clicks.
            _addIn.ActiveTaskPaneControl.RunModelClicked += (sender, e) => runs++;
            using (Dialogs dialogs = new Dialogs())
            {
                _addIn.ActiveTaskPaneControl.ToolStrip.Items[0].PerformClick();
                _ribbon.BtnSolve.PerformClick();
                Assert.Equal(2, runs);
                // WorkBookMgr.RunModel, subscribed too, reports the unknown language
                Assert.Equal(new[] { "SolverStudio Error: OK", "SolverStudio Error: OK" }, dialogs.Texts);
            }
        }

        [Fact]
        public void ModelsAreSavedInTheWorkbookFollowRenamedSheetsAndComeBackWhenItIsOpened()
        {
            // Of three sheets, the second is renamed and the third deleted before saving. The part
            // must drop "three" and keep "two" under the new name.
            Excel.Workbook workbook = WorkbookWithModels("one", "two", "three");
            ((Excel.Worksheet)workbook.Worksheets[2]).Name = "Renamed";
            ((Excel.Worksheet)workbook.Worksheets[3]).Delete();
            string path = Path.Combine(AddInFixture.TempDir(), "models.xml");
            workbook.SaveAs(path);
            Assert.DoesNotContain("three", PartXML(workbook));
            workbook.Close();

            // Opening the file must create a manager and make it active without any toggle click.
            workbook = _app.Workbooks.Open(path);
            Assert.Same(_addIn._workBookMgrs[workbook], WorkBookMgr.ActiveWorkBookMgr);
            // The first sheet is active on open, so its model is shown.
            Assert.Equal("one", Editor.Text);
            ((Excel.Worksheet)workbook.Worksheets["Renamed"]).Activate();
            Assert.Equal("two", Editor.Text);
        }

        [Fact]
        public void TypingWritesThePartAtMostEvery10SecondsAndSavingWritesItOnlyWhenSomethingChanged()
        {
            Excel.Workbook workbook = WorkbookWithModels("first");
            // The first model is in the part as soon as it is typed.
            Assert.Contains("first", PartXML(workbook));
            Editor.Text = "second";
            // Text typed straight afterwards is not yet written to the part, because of the
            // 10-second limit, but the workbook is already marked unsaved.
            Assert.DoesNotContain("second", PartXML(workbook));
            Assert.False(workbook.Saved);

            workbook.SaveAs(Path.Combine(AddInFixture.TempDir(), "book.xml"));
            Microsoft.Office.Core.CustomXMLPart part = workbook.CustomXMLParts[1];
            // SaveAs writes the pending text into the part.
            Assert.Contains("second", part.XML);
            workbook.Save();
            // Saving with nothing changed must keep the same part object, which the test takes to
            // mean the part was not rewritten.
            Assert.Same(part, workbook.CustomXMLParts[1]);
        }

        [Fact]
        public void SwitchingSheetsCopiesNoTextAndLeavesASavedWorkbookSaved()
        {
            Excel.Workbook workbook = WorkbookWithModels("one", "two");
            workbook.SaveAs(Path.Combine(AddInFixture.TempDir(), "book.xml"));
            ((Excel.Worksheet)workbook.Worksheets[1]).Activate();
            ((Excel.Worksheet)workbook.Worksheets[2]).Activate();
            // SaveAs left the workbook saved, and switching sheets back and forth must not change
            // that.
            Assert.True(workbook.Saved);
            Assert.Equal("two", Editor.Text);
            ((Excel.Worksheet)workbook.Worksheets[1]).Activate();
            // After the round trip, sheet 1's stored file still holds its own text.
            Assert.Equal("one", _addIn.ActiveWorkBookMgr.ActiveStoredFile.FileText);
        }

        [Fact]
        public void TheManagerOfAClosedWorkbookIsPurged()
        {
            Excel.Workbook closed = WorkbookWithModels("one");
            WorkbookWithModels("two");
            closed.Close();
            _app.Workbooks.Add();
            // The purge is checked after the next Add. Exactly one manager must remain, and none
            // for the closed workbook.
            Assert.False(_addIn._workBookMgrs.ContainsKey(closed));
            Assert.Single(_addIn._workBookMgrs);
        }

        [Fact]
        public void ShowTextFileFromARunningModelShowsTheFileInTheViewerPane()
        {
            string path = Path.Combine(AddInFixture.TempDir(), "listing.txt");
            // The CRLF line endings must come through unchanged in the viewer's Text.
            File.WriteAllText(path, "solver listing\r\nline two");
            using (ExcelHost.HostForm window = new ExcelHost.HostForm(_app))
            {
                // As at the start: the panes are made before the window is shown
                window.ShowAddIn(_addIn);
                // From inside Python, the model reaches the add-in by reflection on the non-public
                // static ThisAddIn property of SolverStudio.Globals and calls ShowTextFile with
                // the listing's path. The r'' prefix keeps any backslashes in the path literal.
                WorkbookWithModels("from System import Type\nfrom System.Reflection import BindingFlags\n" +
                    "addIn = Type.GetType('SolverStudio.Globals, SolverStudio').GetProperty('ThisAddIn', BindingFlags.NonPublic | BindingFlags.Static).GetValue(None)\n" +
                    "addIn.ShowTextFile(r'" + path + "')");
                window.Show();
                _ribbon.BtnSolve.PerformClick();

                // The viewer pane's first control is the text box holding the file.
                TextBox text = (TextBox)_addIn.ActiveViewerTaskPaneControl.Controls[0];
                Assert.True(text.Visible);
                // Made on the window's thread, where it is painted
                Assert.False(text.InvokeRequired);
                Assert.Equal("solver listing\r\nline two", text.Text);
                Assert.True(text.ReadOnly);
            }
        }
    }
}

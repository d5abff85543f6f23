// STAND-IN for Excel's own window: File and Window menus, the active sheet's cells in a grid, sheet
// tabs, the add-in's ribbon buttons and its visible task panes. It only calls the Excel stand-in's
// object model (Workbooks.Add/Open, ActivateWorkbook, Activate, Save, Close...), which raises the events.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public class HostForm : Form
    {
        private const int GridRows = 100, GridColumns = 26;  // A..Z
        private const string FileFilter = "Workbooks (*.xml)|*.xml|All files (*.*)|*.*";

        private readonly Excel.Application _application;
        private readonly MenuStrip _menu = new MenuStrip();
        private readonly ToolStrip _ribbon = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        private readonly ToolStrip _sheetTabs = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
        private readonly Panel _main = new Panel { Dock = DockStyle.Fill };
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill };
        private readonly Timer _timer = new Timer { Interval = 1000 };
        private readonly List<ToolStripItem> _workbookItems = new List<ToolStripItem>();
        private readonly Dictionary<CustomTaskPane, Panel> _paneHosts = new Dictionary<CustomTaskPane, Panel>();
        private AddInBase _addIn;
        private bool _refreshing;

        /// <summary>Builds the window for the application; the add-in's parts come with ShowAddIn.</summary>
        public HostForm(Excel.Application application)
        {
            _application = application;
            Text = "Excel";
            Size = new Size(1200, 800);

            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&New", null, (s, e) => Do(() => _application.Workbooks.Add()));
            file.DropDownItems.Add("&Open...", null, (s, e) => Do(OpenWorkbook));
            _workbookItems.Add(file.DropDownItems.Add("&Save", null, (s, e) => Do(() => SaveWorkbook(_application.ActiveWorkbook, false))));
            _workbookItems.Add(file.DropDownItems.Add("Save &As...", null, (s, e) => Do(() => SaveWorkbook(_application.ActiveWorkbook, true))));
            _workbookItems.Add(file.DropDownItems.Add("&Close", null, (s, e) => Do(() => CloseWorkbook(_application.ActiveWorkbook))));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());

            ToolStripMenuItem sheet = new ToolStripMenuItem("&Sheet");
            sheet.DropDownItems.Add("&Insert sheet", null, (s, e) => Do(() => _application.ActiveWorkbook.Worksheets.Add()));
            sheet.DropDownItems.Add("&Rename sheet...", null, (s, e) => Do(RenameSheet));
            sheet.DropDownItems.Add("&Delete sheet", null, (s, e) => Do(DeleteSheet));
            _workbookItems.Add(sheet);

            ToolStripMenuItem window = new ToolStripMenuItem("&Window");
            window.DropDownItems.Add(new ToolStripSeparator());
            window.DropDownOpening += (s, e) => ListWorkbooks(window);
            _menu.Items.AddRange(new ToolStripItem[] { file, sheet, window });

            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.RowHeadersWidth = 60;
            for (int c = 0; c < GridColumns; c++)
                _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = ((char)('A' + c)).ToString(), ValueType = typeof(string), SortMode = DataGridViewColumnSortMode.NotSortable, Width = 72 });
            _grid.Rows.Add(GridRows);
            for (int r = 0; r < GridRows; r++)
                _grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
            _grid.CellBeginEdit += (s, e) => _application.CellEditMode = true;
            _grid.CellValueChanged += Grid_CellValueChanged;
            _grid.CellEndEdit += (s, e) =>
            {
                _application.CellEditMode = false;
                RefreshCells();
            };

            _main.Controls.Add(_grid);
            _main.Controls.Add(_sheetTabs);
            Controls.Add(_main);
            Controls.Add(_ribbon);
            Controls.Add(_menu);
            MainMenuStrip = _menu;

            // The add-in may write cells from its pane (Run) without any event the window sees.
            _timer.Tick += (s, e) =>
            {
                if (!Application.OpenForms.Cast<Form>().Any(f => f.Modal))
                    RefreshCells();
            };
            _timer.Start();
            RefreshAll();
        }

        /// <summary>Shows the started add-in's ribbon buttons and task panes, and follows the Application's events.</summary>
        public void ShowAddIn(AddInBase addIn)
        {
            _addIn = addIn;
            foreach (RibbonBase ribbon in addIn.GetRibbons().OfType<RibbonBase>())
                foreach (RibbonTab tab in ribbon.Tabs)
                {
                    _ribbon.Items.Add(new ToolStripLabel(tab.Label + ":"));
                    foreach (RibbonGroup group in tab.Groups)
                    {
                        foreach (RibbonButton item in group.Items.OfType<RibbonButton>())
                        {
                            RibbonButton button = item;
                            _ribbon.Items.Add(new ToolStripButton(item.Label, null, (s, e) => Do(button.PerformClick, true)) { Tag = item });
                        }
                        _ribbon.Items.Add(new ToolStripSeparator());
                    }
                }
            // Hooked after the add-in's own handlers, so the window shows what they did. Excel lays
            // out its panes on its own thread, whichever thread shows or hides one.
            addIn.CustomTaskPanes.Changed += (s, e) =>
            {
                if (InvokeRequired)
                    Invoke((MethodInvoker)LayoutPanes);
                else
                    LayoutPanes();
            };
            _application.WorkbookActivate += wb => RefreshAll();
            _application.WorkbookDeactivate += wb => RefreshAll();
            _application.SheetActivate += sh => RefreshAll();
            RefreshAll();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _application.Hwnd = Handle.ToInt32();
        }

        /// <summary>Closing the window closes the workbooks (asking to save changes), then shuts the add-in down.</summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            foreach (Excel.Workbook wb in _application.Workbooks)
            {
                if (!CloseWorkbook(wb))
                {
                    e.Cancel = true;
                    RefreshAll();
                    return;
                }
            }
            _timer.Stop();
        }

        /// <summary>The window's timer goes with it, so a disposed window refreshes nothing.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (_addIn != null)
                _addIn.StopAddIn();
        }

        /// <summary>Runs a user's command; an error is shown as Excel shows it (a ribbon click's in full, as VSTO does).</summary>
        private void Do(Action action, bool fromRibbon = false)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, fromRibbon ? ex.ToString() : ex.Message, fromRibbon ? "Add-in error" : "Excel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            RefreshAll();
        }

        private void OpenWorkbook()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = FileFilter })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _application.Workbooks.Open(dialog.FileName);
            }
        }

        /// <summary>Saves the workbook, asking for a file name for Save As or a workbook never saved. Returns whether it is saved.</summary>
        private bool SaveWorkbook(Excel.Workbook wb, bool saveAs)
        {
            if (saveAs || wb.Path == "")
            {
                using (SaveFileDialog dialog = new SaveFileDialog { Filter = FileFilter, DefaultExt = "xml", FileName = wb.Name })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return false;
                    wb.SaveAs(dialog.FileName);
                }
            }
            else
                wb.Save();
            return wb.Saved;
        }

        /// <summary>Closes the workbook, first asking whether to save changes. Returns whether it closed.</summary>
        private bool CloseWorkbook(Excel.Workbook wb)
        {
            if (!wb.Saved)
            {
                DialogResult answer = MessageBox.Show(this, "Do you want to save the changes you made to '" + wb.Name + "'?", "Excel", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (answer == DialogResult.Cancel || (answer == DialogResult.Yes && !SaveWorkbook(wb, false)))
                    return false;
            }
            return wb.Close(false);
        }

        private void RenameSheet()
        {
            Excel.Worksheet ws = (Excel.Worksheet)_application.ActiveWorkbook.ActiveSheet;
            string name = Prompt("Rename sheet", ws.Name);
            if (name != null)
                ws.Name = name;
        }

        private void DeleteSheet()
        {
            Excel.Workbook wb = _application.ActiveWorkbook;
            if (wb.Worksheets.Count == 1)
                throw new InvalidOperationException("A workbook must contain at least one visible worksheet.");
            if (MessageBox.Show(this, "Excel will permanently delete this sheet. Do you want to continue?", "Excel", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                ((Excel.Worksheet)wb.ActiveSheet).Delete();
        }

        /// <summary>A small dialog asking for a line of text; null when cancelled.</summary>
        private string Prompt(string title, string value)
        {
            using (Form form = new Form { Text = title, ClientSize = new Size(300, 64), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                TextBox box = new TextBox { Text = value, Location = new Point(8, 8), Width = 284 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(136, 36) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(217, 36) };
                form.Controls.AddRange(new Control[] { box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog(this) == DialogResult.OK ? box.Text : null;
            }
        }

        /// <summary>The Window menu lists the open workbooks; choosing one activates it.</summary>
        private void ListWorkbooks(ToolStripMenuItem window)
        {
            window.DropDownItems.Clear();
            foreach (Excel.Workbook wb in _application.Workbooks)
            {
                Excel.Workbook book = wb;
                ToolStripMenuItem item = new ToolStripMenuItem(wb.Name, null, (s, e) => Do(() => _application.ActivateWorkbook(book)));
                item.Checked = ReferenceEquals(wb, _application.ActiveWorkbook);
                window.DropDownItems.Add(item);
            }
            if (window.DropDownItems.Count == 0)
                window.DropDownItems.Add(new ToolStripMenuItem("(no workbook)") { Enabled = false });
        }

        /// <summary>Shows the active workbook: title, sheet tabs, cells, ribbon states and task panes.</summary>
        private void RefreshAll()
        {
            Excel.Workbook wb = _application.ActiveWorkbook;
            Text = wb == null ? "Excel" : wb.Name + " - Excel";
            foreach (ToolStripItem item in _workbookItems)
                item.Enabled = wb != null;
            _grid.Visible = wb != null;
            RefreshSheetTabs(wb);
            RefreshCells();
            LayoutPanes();
        }

        /// <summary>Shows the ribbon buttons' states: enabled, and pressed for a toggle.</summary>
        private void RefreshRibbon()
        {
            foreach (ToolStripButton button in _ribbon.Items.OfType<ToolStripButton>())
            {
                RibbonControl control = (RibbonControl)button.Tag;
                button.Enabled = control.Enabled;
                if (control is RibbonToggleButton)
                    button.Checked = ((RibbonToggleButton)control).Checked;
            }
        }

        /// <summary>One tab per sheet, remade only when the sheets or their names change; the active one is checked.</summary>
        private void RefreshSheetTabs(Excel.Workbook wb)
        {
            List<Excel.Worksheet> sheets = wb == null ? new List<Excel.Worksheet>() : wb.Worksheets.Cast<Excel.Worksheet>().ToList();
            List<ToolStripButton> tabs = _sheetTabs.Items.OfType<ToolStripButton>().ToList();
            if (!tabs.Select(t => t.Tag).SequenceEqual(sheets) || tabs.Any(t => t.Text != ((Excel.Worksheet)t.Tag).Name))
            {
                _sheetTabs.Items.Clear();
                foreach (Excel.Worksheet ws in sheets)
                {
                    Excel.Worksheet sheet = ws;
                    _sheetTabs.Items.Add(new ToolStripButton(ws.Name, null, (s, e) => Do(sheet.Activate)) { Tag = ws });
                }
            }
            object active = wb == null ? null : wb.ActiveSheet;
            foreach (ToolStripButton tab in _sheetTabs.Items)
                tab.Checked = ReferenceEquals(tab.Tag, active);
        }

        /// <summary>Shows the active sheet's values (the first rows and columns) where they differ from the grid.</summary>
        private void RefreshCells()
        {
            Excel.Workbook wb = _application.ActiveWorkbook;
            if (wb == null || _grid.IsCurrentCellInEditMode)
                return;
            Excel.Worksheet ws = (Excel.Worksheet)wb.ActiveSheet;
            object[,] values = (object[,])ws.get_Range("A1:Z" + GridRows).Value2;
            _refreshing = true;
            for (int r = 0; r < GridRows; r++)
                for (int c = 0; c < GridColumns; c++)
                {
                    string text = Convert.ToString(values[r + 1, c + 1], CultureInfo.InvariantCulture);
                    if ((_grid[c, r].Value as string ?? "") != text)
                        _grid[c, r].Value = text;
                }
            _refreshing = false;
        }

        /// <summary>A typed value goes to the cell; the stand-in turns numeric text into a number.</summary>
        private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_refreshing || e.RowIndex < 0)
                return;
            Excel.Worksheet ws = (Excel.Worksheet)_application.ActiveWorkbook.ActiveSheet;
            Excel.Range cell = ws.Cells[e.RowIndex + 1, e.ColumnIndex + 1];
            cell.Value2 = _grid[e.ColumnIndex, e.RowIndex].Value as string;
        }

        /// <summary>Docks at the right the visible panes of the active workbook's window (and those shown with every window), with the ribbon's states.</summary>
        private void LayoutPanes()
        {
            if (_addIn == null)
                return;
            RefreshRibbon();
            Excel.Workbook wb = _application.ActiveWorkbook;
            object window = wb == null ? null : wb.Windows[1];
            foreach (CustomTaskPane pane in _addIn.CustomTaskPanes)
            {
                Panel host;
                if (!_paneHosts.TryGetValue(pane, out host))
                {
                    host = NewPaneHost(pane);
                    _paneHosts.Add(pane, host);
                    _main.Controls.Add(host);
                }
                host.Width = pane.Width;
                host.Visible = pane.Visible && (pane.Window == null || pane.Window == window);
            }
            foreach (CustomTaskPane removed in _paneHosts.Keys.Except(_addIn.CustomTaskPanes).ToList())
            {
                _main.Controls.Remove(_paneHosts[removed]);
                _paneHosts.Remove(removed);
            }
        }

        /// <summary>A pane's frame: its title and a close button (which hides it, as Excel's does) above its control.</summary>
        private Panel NewPaneHost(CustomTaskPane pane)
        {
            Panel host = new Panel { Dock = DockStyle.Right, BorderStyle = BorderStyle.FixedSingle };
            Panel header = new Panel { Dock = DockStyle.Top, Height = 24 };
            header.Controls.Add(new Label { Text = pane.Title, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft });
            Button close = new Button { Text = "X", Dock = DockStyle.Right, Width = 24 };
            close.Click += (s, e) => pane.Visible = false;
            header.Controls.Add(close);
            pane.Control.Dock = DockStyle.Fill;
            host.Controls.Add(pane.Control);
            host.Controls.Add(header);
            return host;
        }
    }
}

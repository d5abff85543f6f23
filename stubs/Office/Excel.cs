// STAND-IN for Microsoft.Office.Interop.Excel (Excel's COM object model), which is not served.
// Only the members the add-in calls, working in memory: workbooks of worksheets of cells, defined
// names, custom XML parts, events. Workbook files are this stand-in's own plain XML (WorkbookFile.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }

    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WindowDeactivateEventHandler(Workbook Wb, Window Wn);
    public delegate void WorkbookEvents_ActivateEventHandler();
    public delegate void WorkbookEvents_DeactivateEventHandler();
    public delegate void WorkbookEvents_BeforeSaveEventHandler(bool SaveAsUI, ref bool Cancel);
    public delegate void WorkbookEvents_SheetActivateEventHandler(object Sh);
    public delegate void WorkbookEvents_WindowActivateEventHandler(Window Wn);
    public delegate void WorkbookEvents_WindowDeactivateEventHandler(Window Wn);

    /// <summary>Raises events the way Excel does: an exception thrown by one handler is ignored.</summary>
    static class Events
    {
        public static void Raise(Delegate d, params object[] args)
        {
            if (d == null) return;
            foreach (Delegate h in d.GetInvocationList())
            {
                try { h.DynamicInvoke(args); }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("Excel stand-in: an event handler threw: " + (ex.InnerException ?? ex).Message); }
            }
        }

        public static COMException Error(string message)
        {
            return new COMException(message, unchecked((int)0x800A03EC));
        }
    }

    public class Application
    {
        private Workbook _activeWorkbook;
        private int _bookNumber;

        public Application()
        {
            Workbooks = new Workbooks(this);
            // The add-in list starts empty here, whereas Excel's AddIns lists the add-ins already
            // known to it.
            AddIns = new AddIns();
            CommandBars = new CommandBars(this);
        }

        /// <summary>
        /// Version is fixed at "16.0" in this stub, whereas Excel reports the version that is
        /// actually running.
        /// </summary>
        public string Version { get { return "16.0"; } }
        /// <summary>
        /// Hwnd is a plain settable number here and stays zero until something sets it; in Excel it
        /// is read-only and gives the handle of Excel's main window.
        /// </summary>
        public int Hwnd { get; set; }
        public Workbooks Workbooks { get; private set; }
        public AddIns AddIns { get; private set; }
        public CommandBars CommandBars { get; private set; }
        /// <summary>Stand-in only: true while the user edits a cell (the host sets it).</summary>
        public bool CellEditMode { get; set; }
        public Workbook ActiveWorkbook { get { return _activeWorkbook; } }
        public dynamic ActiveSheet { get { return _activeWorkbook == null ? null : _activeWorkbook.ActiveSheet; } }

        public event AppEvents_NewWorkbookEventHandler NewWorkbook;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        public event AppEvents_WindowActivateEventHandler WindowActivate;
        public event AppEvents_WindowDeactivateEventHandler WindowDeactivate;

        /// <summary>Runs no macros: like Excel for a macro it cannot find, it throws.</summary>
        public object Run(object Macro, object Arg1 = null, object Arg2 = null, object Arg3 = null)
        {
            throw Events.Error("Cannot run the macro '" + Macro + "'. The macro may not be available in this workbook or all macros may be disabled.");
        }

        internal string NextBookName() { return "Book" + (++_bookNumber); }

        internal void RaiseNewWorkbook(Workbook wb) { Events.Raise(NewWorkbook, wb); }
        internal void RaiseWorkbookOpen(Workbook wb) { Events.Raise(WorkbookOpen, wb); }

        internal bool RaiseBeforeClose(Workbook wb)
        {
            bool cancel = false;
            if (WorkbookBeforeClose != null)
                foreach (AppEvents_WorkbookBeforeCloseEventHandler h in WorkbookBeforeClose.GetInvocationList())
                    try { h(wb, ref cancel); } catch { }
            return cancel;
        }

        internal void RaiseSheetChange(Workbook wb, object oldSheet, object newSheet)
        {
            if (oldSheet != null) Events.Raise(SheetDeactivate, oldSheet);
            wb.RaiseSheetActivate(newSheet);
            Events.Raise(SheetActivate, newSheet);
        }

        /// <summary>Makes the workbook the active one, raising the deactivate and activate events.</summary>
        public void ActivateWorkbook(Workbook wb)
        {
            if (ReferenceEquals(wb, _activeWorkbook)) return;
            Workbook old = _activeWorkbook;
            if (old != null)
            {
                old.RaiseDeactivate();
                Events.Raise(WorkbookDeactivate, old);
                Events.Raise(WindowDeactivate, old, old.Windows[1]);
            }
            _activeWorkbook = wb;
            if (wb != null)
            {
                wb.RaiseActivate();
                Events.Raise(WorkbookActivate, wb);
                Events.Raise(WindowActivate, wb, wb.Windows[1]);
            }
        }

        internal void Closed(Workbook wb)
        {
            if (ReferenceEquals(wb, _activeWorkbook))
            {
                _activeWorkbook = null;
                if (Workbooks.Count > 0)
                    ActivateWorkbook(Workbooks[Workbooks.Count]);
            }
        }
    }

    public class CommandBars
    {
        private readonly Application _application;
        internal CommandBars(Application application) { _application = application; }

        /// <summary>Excel disables its commands (FileNewDefault among them) while a cell is edited.</summary>
        public bool GetEnabledMso(string idMso) { return !_application.CellEditMode; }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Workbook> _list = new List<Workbook>();
        internal Workbooks(Application application) { _application = application; }

        public int Count { get { return _list.Count; } }
        public Workbook this[object index]
        {
            get
            {
                // An integer index outside 1..Count throws the list's ArgumentOutOfRangeException
                // here; Excel gives its "Subscript out of range" COM error instead.
                if (index is int) return _list[(int)index - 1];
                Workbook wb = _list.FirstOrDefault(w => string.Equals(w.Name, (string)index, StringComparison.OrdinalIgnoreCase));
                if (wb == null) throw Events.Error("Subscript out of range");
                return wb;
            }
        }
        public IEnumerator GetEnumerator() { return _list.ToList().GetEnumerator(); }

        /// <summary>A new workbook with one sheet; it raises NewWorkbook, then becomes active.</summary>
        public Workbook Add(object Template = null)
        {
            // Template is ignored, so every new workbook starts with one blank sheet; Excel can
            // base the new workbook on a template file or on a sheet type passed in Template.
            Workbook wb = new Workbook(_application, _application.NextBookName(), null);
            wb.SetActiveSheet(wb.Worksheets.AddSheet(null, "Sheet1"), false);
            _list.Add(wb);
            _application.RaiseNewWorkbook(wb);
            _application.ActivateWorkbook(wb);
            return wb;
        }

        /// <summary>Reads a workbook file of this stand-in's format; it raises WorkbookOpen, then becomes active.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null, object AddToMru = null)
        {
            // Every argument but Filename is ignored, so ReadOnly, Password, UpdateLinks and the
            // rest have no effect here, unlike in Excel.
            string fullName = System.IO.Path.GetFullPath(Filename);
            Workbook wb = new Workbook(_application, System.IO.Path.GetFileName(fullName), fullName);
            WorkbookFile.Read(wb, fullName);
            _list.Add(wb);
            _application.RaiseWorkbookOpen(wb);
            _application.ActivateWorkbook(wb);
            return wb;
        }

        internal void Remove(Workbook wb) { _list.Remove(wb); }
    }

    public class Window
    {
        private readonly Workbook _workbook;
        internal Window(Workbook workbook) { _workbook = workbook; }
        public string Caption { get { return _workbook.Name; } }
        public int WindowNumber { get { return 1; } }
    }

    public class Windows
    {
        private readonly Window _window;
        internal Windows(Window window) { _window = window; }
        public int Count { get { return 1; } }
        /// <summary>
        /// Any index, even one past Count, gives the single window; Excel throws for an index that
        /// has no window.
        /// </summary>
        public Window this[object index] { get { return _window; } }
    }

    public class Workbook
    {
        private string _name;
        private bool _closed;
        private object _activeSheet;

        internal Workbook(Application application, string name, string fullName)
        {
            Application = application;
            _name = name;
            FullNameOnDisk = fullName;
            Worksheets = new Sheets(this);
            Names = new Names(this, null);
            CustomXMLParts = new CustomXMLParts(() => Saved = false);
            Windows = new Windows(new Window(this));
            Saved = true;
        }

        public Application Application { get; private set; }
        internal string FullNameOnDisk { get; private set; }

        /// <summary>Reading the name of a closed workbook throws, as it does through COM.</summary>
        public string Name
        {
            get
            {
                if (_closed) throw new COMException("The object invoked has disconnected from its clients.", unchecked((int)0x80010108));
                return _name;
            }
        }
        public string Path { get { return FullNameOnDisk == null ? "" : System.IO.Path.GetDirectoryName(FullNameOnDisk); } }
        public string FullName { get { return FullNameOnDisk ?? Name; } }
        public bool IsAddin { get; set; }
        public bool Saved { get; set; }
        public Sheets Worksheets { get; private set; }
        public Names Names { get; private set; }
        public CustomXMLParts CustomXMLParts { get; private set; }
        public Windows Windows { get; private set; }

        public dynamic ActiveSheet { get { return _activeSheet; } }

        public event WorkbookEvents_ActivateEventHandler Activate;
        public event WorkbookEvents_DeactivateEventHandler Deactivate;
        public event WorkbookEvents_BeforeSaveEventHandler BeforeSave;
        public event WorkbookEvents_SheetActivateEventHandler SheetActivate;
        public event WorkbookEvents_WindowActivateEventHandler WindowActivate;
        public event WorkbookEvents_WindowDeactivateEventHandler WindowDeactivate;

        internal void RaiseActivate()
        {
            Events.Raise(Activate);
            Events.Raise(WindowActivate, Windows[1]);
        }

        internal void RaiseDeactivate()
        {
            Events.Raise(Deactivate);
            Events.Raise(WindowDeactivate, Windows[1]);
        }

        internal void RaiseSheetActivate(object sheet) { Events.Raise(SheetActivate, sheet); }

        /// <summary>Makes the sheet active; the sheet events are raised when the workbook is the active one.</summary>
        internal void SetActiveSheet(Worksheet sheet, bool raiseEvents)
        {
            object old = _activeSheet;
            if (ReferenceEquals(old, sheet)) return;
            _activeSheet = sheet;
            if (raiseEvents && ReferenceEquals(Application.ActiveWorkbook, this))
                Application.RaiseSheetChange(this, old, sheet);
        }

        public void Save()
        {
            if (FullNameOnDisk == null) throw Events.Error("The workbook has no file name; use SaveAs.");
            SaveFile(FullNameOnDisk, false);
        }

        public void SaveAs(object Filename)
        {
            SaveFile(System.IO.Path.GetFullPath((string)Filename), true);
        }

        private void SaveFile(string fullName, bool saveAsUI)
        {
            bool cancel = false;
            if (BeforeSave != null)
                foreach (WorkbookEvents_BeforeSaveEventHandler h in BeforeSave.GetInvocationList())
                    try { h(saveAsUI, ref cancel); } catch { }
            if (cancel) return;
            WorkbookFile.Write(this, fullName);
            FullNameOnDisk = fullName;
            _name = System.IO.Path.GetFileName(fullName);
            Saved = true;
        }

        /// <summary>Closes the workbook (without saving); BeforeClose may cancel it. Returns whether it closed.</summary>
        public bool Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            // SaveChanges, Filename and RouteWorkbook are ignored, so changes are simply dropped.
            // In Excel, SaveChanges true saves first, and with it omitted on a changed workbook
            // Excel asks the user.
            if (_closed) return true;
            if (Application.RaiseBeforeClose(this)) return false;
            if (ReferenceEquals(Application.ActiveWorkbook, this))
            {
                RaiseDeactivate();
                Application.ActivateWorkbook(null);
            }
            Application.Workbooks.Remove(this);
            _closed = true;
            Application.Closed(this);
            return true;
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook _workbook;
        private readonly List<Worksheet> _list = new List<Worksheet>();
        internal Sheets(Workbook workbook) { _workbook = workbook; }

        public int Count { get { return _list.Count; } }
        public IEnumerator GetEnumerator() { return _list.ToList().GetEnumerator(); }

        public object this[object index]
        {
            get
            {
                if (index is int) return _list[(int)index - 1];
                Worksheet ws = Find((string)index);
                if (ws == null) throw Events.Error("Subscript out of range");
                return ws;
            }
        }

        internal Worksheet Find(string name)
        {
            string n = name.Trim('\'');
            return _list.FirstOrDefault(w => string.Equals(w.Name, n, StringComparison.OrdinalIgnoreCase));
        }

        internal Worksheet AddSheet(Worksheet before, string name)
        {
            Worksheet ws = new Worksheet(_workbook, name);
            int at = before == null ? _list.Count : _list.IndexOf(before);
            _list.Insert(at < 0 ? _list.Count : at, ws);
            return ws;
        }

        /// <summary>Adds a sheet before the given one (or at the end) and activates it, as Excel does.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // After, Count and Type are ignored: one sheet is added, before Before or else at the
            // end. Excel can place the sheet after a given sheet and add several. With neither
            // Before nor After, Excel inserts the new sheet before the active sheet rather than
            // last.
            int n = _list.Count + 1;
            while (Find("Sheet" + n) != null) n++;
            Worksheet ws = AddSheet(Before as Worksheet, "Sheet" + n);
            _workbook.Saved = false;
            ws.Activate();
            return ws;
        }

        internal void Remove(Worksheet ws) { _list.Remove(ws); }
    }

    public class Outline
    {
        /// <summary>
        /// ShowLevels does nothing and returns null, whereas Excel expands or collapses the outline
        /// to the given row and column levels.
        /// </summary>
        public object ShowLevels(object RowLevels = null, object ColumnLevels = null) { return null; }
    }

    /// <summary>The Range[cell1, cell2] property of a worksheet.</summary>
    public class RangeIndexer
    {
        private readonly Worksheet _sheet;
        internal RangeIndexer(Worksheet sheet) { _sheet = sheet; }
        public Range this[object Cell1, object Cell2 = null] { get { return _sheet.get_Range(Cell1, Cell2); } }
    }

    public class Worksheet
    {
        internal readonly Dictionary<long, object> CellValues = new Dictionary<long, object>();
        private readonly Workbook _workbook;
        private string _name;
        private bool _deleted;

        internal Worksheet(Workbook workbook, string name)
        {
            _workbook = workbook;
            _name = name;
            Names = new Names(workbook, this);
            Outline = new Outline();
        }

        internal const int MaxRows = 1048576, MaxColumns = 16384;

        public Application Application { get { return _workbook.Application; } }
        public dynamic Parent { get { return _workbook; } }
        internal Workbook Workbook { get { return _workbook; } }
        public Names Names { get; private set; }
        public Outline Outline { get; private set; }

        /// <summary>A name Excel would refuse (empty, too long, reserved characters, or taken) throws.</summary>
        public string Name
        {
            get
            {
                if (_deleted) throw new COMException("Object required", unchecked((int)0x800A01A8));
                return _name;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(new[] { ':', '\\', '/', '?', '*', '[', ']' }) >= 0
                    || value.StartsWith("'") || value.EndsWith("'"))
                    throw Events.Error("The sheet name '" + value + "' is not valid.");
                Worksheet other = _workbook.Worksheets.Find(value);
                if (other != null && other != this)
                    throw Events.Error("That name is already taken. Try a different one.");
                // A reference may quote the sheet's name even where it needs no quotes.
                foreach (Name n in _workbook.Names)
                    foreach (string old in new[] { Reference.QuoteSheet(_name), "'" + _name.Replace("'", "''") + "'" })
                        n.RefersTo = n.RefersTo.Replace("=" + old + "!", "=" + Reference.QuoteSheet(value) + "!");
                _name = value;
                _workbook.Saved = false;
            }
        }

        public Range Cells { get { return new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Cells); } }
        public Range Rows { get { return new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Rows); } }
        public Range Columns { get { return new Range(this, 1, 1, MaxRows, MaxColumns, RangeKind.Columns); } }
        public RangeIndexer Range { get { return new RangeIndexer(this); } }

        /// <summary>A range by address ("A1", "$A$1:$B$3", "Sheet2!A1"), by defined name, or spanning two ranges.</summary>
        public Microsoft.Office.Interop.Excel.Range get_Range(object Cell1, object Cell2 = null)
        {
            Range first = Cell1 as Range ?? Resolve((string)Cell1);
            if (Cell2 == null || Cell2 == Type.Missing) return first;
            Range second = Cell2 as Range ?? Resolve((string)Cell2);
            return new Range(this, Math.Min(first.Row, second.Row), Math.Min(first.Column, second.Column),
                Math.Max(first.LastRow, second.LastRow), Math.Max(first.LastColumn, second.LastColumn), RangeKind.Cells);
        }

        private Range Resolve(string reference)
        {
            Name name = Names.Find(reference) ?? _workbook.Names.Find(reference);
            if (name != null) return name.RefersToRange;
            Range r = Reference.Parse(_workbook, this, reference);
            if (r == null) throw Events.Error("Method 'Range' of object '_Worksheet' failed");
            return r;
        }

        /// <summary>Makes this the active sheet of its workbook (raising SheetActivate when the workbook is active).</summary>
        public void Activate()
        {
            _workbook.SetActiveSheet(this, true);
        }

        /// <summary>Removes the sheet; its names go with it, and reading its name afterwards throws.</summary>
        public void Delete()
        {
            if (_workbook.Worksheets.Count == 1)
                throw Events.Error("A workbook must contain at least one visible worksheet.");
            bool wasActive = ReferenceEquals((object)_workbook.ActiveSheet, this);
            _workbook.Worksheets.Remove(this);
            _workbook.Names.RemoveReferringTo(this);
            _deleted = true;
            _workbook.Saved = false;
            if (wasActive && _workbook.Worksheets.Count > 0)
                ((Worksheet)_workbook.Worksheets[1]).Activate();
        }

        internal object GetCell(int row, int col)
        {
            object v;
            return CellValues.TryGetValue(Key(row, col), out v) ? v : null;
        }

        /// <summary>Stores a value as Excel does: numbers as double, text that reads as a number as a number, "'text" as text.</summary>
        internal void SetCell(int row, int col, object value)
        {
            value = Normalise(value);
            long key = Key(row, col);
            if (value == null) CellValues.Remove(key); else CellValues[key] = value;
            _workbook.Saved = false;
        }

        internal static long Key(int row, int col) { return ((long)row << 16) | (uint)col; }

        internal static object Normalise(object value)
        {
            if (value == null || value is string || value is double || value is bool) 
            {
                string s = value as string;
                if (s == null) return value;
                if (s.Length == 0) return null;
                if (s.StartsWith("'")) return s.Substring(1);
                double d;
                if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return d;
                return s;
            }
            if (value is DBNull || value == Type.Missing) return null;
            if (value is Range) return ((Range)value).Value2;
            if (value is IConvertible && !(value is char) && !(value is DateTime))
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            // A DateTime reaches this line and is stored as its text; Excel stores a date written
            // through Value2 as its date serial number.
            return value.ToString();
        }
    }

    public enum RangeKind { Cells, Rows, Columns }

    public class Range : IEnumerable
    {
        private readonly Worksheet _sheet;
        private readonly RangeKind _kind;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn, RangeKind kind)
        {
            _sheet = sheet;
            Row = row; Column = column; LastRow = lastRow; LastColumn = lastColumn;
            _kind = kind;
        }

        public Worksheet Worksheet { get { return _sheet; } }
        public Application Application { get { return _sheet.Application; } }
        public int Row { get; private set; }
        public int Column { get; private set; }
        internal int LastRow { get; private set; }
        internal int LastColumn { get; private set; }
        internal int RowCount { get { return LastRow - Row + 1; } }
        internal int ColumnCount { get { return LastColumn - Column + 1; } }

        public Range Rows { get { return new Range(_sheet, Row, Column, LastRow, LastColumn, RangeKind.Rows); } }
        public Range Columns { get { return new Range(_sheet, Row, Column, LastRow, LastColumn, RangeKind.Columns); } }
        public Range Cells { get { return new Range(_sheet, Row, Column, LastRow, LastColumn, RangeKind.Cells); } }

        /// <summary>Rows counts rows, Columns counts columns, any other range counts cells.</summary>
        public int Count
        {
            get
            {
                switch (_kind)
                {
                    case RangeKind.Rows: return RowCount;
                    case RangeKind.Columns: return ColumnCount;
                    default: return RowCount * ColumnCount;
                }
            }
        }

        /// <summary>Cells[row, col], 1-based and relative to this range (it may reach beyond it); setting it sets the cell's value.</summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int r = Convert.ToInt32(RowIndex);
                if (ColumnIndex == null)
                {
                    if (_kind == RangeKind.Rows) return new Range(_sheet, Row + r - 1, Column, Row + r - 1, LastColumn, RangeKind.Cells);
                    if (_kind == RangeKind.Columns) return new Range(_sheet, Row, Column + r - 1, LastRow, Column + r - 1, RangeKind.Cells);
                    int c0 = (r - 1) % ColumnCount;
                    int r0 = (r - 1) / ColumnCount;
                    return Cell(Row + r0, Column + c0);
                }
                int c = Convert.ToInt32(ColumnIndex);
                return Cell(Row + r - 1, Column + c - 1);
            }
            set
            {
                Range cell = this[RowIndex, ColumnIndex];
                cell.Value2 = value;
            }
        }

        private Range Cell(int row, int col) { return new Range(_sheet, row, col, row, col, RangeKind.Cells); }

        /// <summary>Rows.get__Default("3:5") gives those whole rows.</summary>
        public Range get__Default(object RowIndex, object ColumnIndex = null)
        {
            string s = RowIndex as string;
            if (s != null && _kind == RangeKind.Rows)
            {
                string[] parts = s.Split(':');
                int a = int.Parse(parts[0]), b = int.Parse(parts[parts.Length - 1]);
                return new Range(_sheet, a, 1, b, Worksheet.MaxColumns, RangeKind.Rows);
            }
            return this[RowIndex, ColumnIndex == Type.Missing ? null : ColumnIndex];
        }

        /// <summary>
        /// Group and Ungroup change nothing and report true, whereas Excel adds or removes an
        /// outline level for the rows or columns.
        /// </summary>
        public object Group() { return true; }
        public object Ungroup() { return true; }

        /// <summary>A scalar for one cell, else a 1-based object[,]; a set takes a scalar (every cell), a 1-D array (a row) or a 2-D array of any lower bound.</summary>
        public dynamic Value2
        {
            get
            {
                if (RowCount == 1 && ColumnCount == 1) return _sheet.GetCell(Row, Column);
                object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 });
                foreach (var kv in _sheet.CellValues)
                {
                    int r = (int)(kv.Key >> 16), c = (int)(kv.Key & 0xFFFF);
                    if (r >= Row && r <= LastRow && c >= Column && c <= LastColumn)
                        values[r - Row + 1, c - Column + 1] = kv.Value;
                }
                return values;
            }
            set
            {
                object v = value;
                Array array = v as Array;
                if (array == null)
                {
                    for (int r = Row; r <= LastRow; r++)
                        for (int c = Column; c <= LastColumn; c++)
                            _sheet.SetCell(r, c, v);
                }
                else if (array.Rank == 1)
                {
                    int lb = array.GetLowerBound(0);
                    for (int j = 0; j < array.Length && j < ColumnCount; j++)
                        for (int r = Row; r <= LastRow; r++)
                            _sheet.SetCell(r, Column + j, array.GetValue(lb + j));
                }
                else
                {
                    int lb0 = array.GetLowerBound(0), lb1 = array.GetLowerBound(1);
                    for (int i = 0; i < array.GetLength(0) && i < RowCount; i++)
                        for (int j = 0; j < array.GetLength(1) && j < ColumnCount; j++)
                            _sheet.SetCell(Row + i, Column + j, array.GetValue(lb0 + i, lb1 + j));
                }
            }
        }

        public string Address { get { return get_Address(); } }

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null)
        {
            // RowAbsolute, ColumnAbsolute, ReferenceStyle and RelativeTo are ignored, so the
            // address is always absolute A1, such as "$B$3:$C$4". Excel can return relative or
            // R1C1 addresses.
            string a = Reference.A1(Row, Column);
            if (RowCount > 1 || ColumnCount > 1) a += ":" + Reference.A1(LastRow, LastColumn);
            if (External is bool && (bool)External) a = "[" + _sheet.Workbook.Name + "]" + _sheet.Name + "!" + a;
            return a;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++) yield return this[i];
        }

        public override bool Equals(object obj)
        {
            Range o = obj as Range;
            return o != null && o._sheet == _sheet && o.Row == Row && o.Column == Column && o.LastRow == LastRow && o.LastColumn == LastColumn;
        }

        public override int GetHashCode() { return Row * 31 + Column; }
    }

    public class Name
    {
        private readonly Workbook _workbook;
        internal Name(Workbook workbook, Worksheet sheet, string name, string refersTo, bool visible)
        {
            _workbook = workbook;
            Sheet = sheet;
            ShortName = name;
            RefersTo = refersTo;
            Visible = visible;
        }

        internal Worksheet Sheet { get; private set; }
        internal string ShortName { get; private set; }

        /// <summary>As Excel reports it: "Sheet1!x" for a name of a sheet, "x" for a name of the workbook.
        /// (Excel's Name.Name is the same text; C# cannot give a class a member of its own name.)</summary>
        public string NameLocal
        {
            get { return Sheet == null ? ShortName : Reference.QuoteSheet(Sheet.Name) + "!" + ShortName; }
        }
        public object Parent { get { return (object)Sheet ?? _workbook; } }
        public bool Visible { get; set; }

        /// <summary>"=Sheet1!$A$1:$B$2" for a range, or a constant such as "=\"Row\"".</summary>
        public string RefersTo { get; internal set; }

        /// <summary>The range the name refers to; a constant has none, and asking throws.</summary>
        public Range RefersToRange
        {
            get
            {
                Range r = Reference.Parse(_workbook, Sheet, RefersTo.TrimStart('='));
                if (r == null) throw Events.Error("Application-defined or object-defined error");
                return r;
            }
        }
    }

    /// <summary>The defined names of a workbook (sheet == null) or of a sheet. All of them are kept in the workbook's collection.</summary>
    public class Names : IEnumerable
    {
        private readonly Workbook _workbook;
        private readonly Worksheet _sheet;
        private readonly List<Name> _all;

        internal Names(Workbook workbook, Worksheet sheet)
        {
            _workbook = workbook;
            _sheet = sheet;
            _all = sheet == null ? new List<Name>() : workbook.Names._all;
        }

        private IEnumerable<Name> Items
        {
            get { return _sheet == null ? _all : _all.Where(n => n.Sheet == _sheet); }
        }

        public int Count { get { return Items.Count(); } }
        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }

        public Name this[object index]
        {
            get
            {
                if (index is int) return Items.ElementAt((int)index - 1);
                Name n = Find((string)index);
                if (n == null) throw Events.Error("The name '" + index + "' does not exist.");
                return n;
            }
        }

        /// <summary>A sheet's collection finds its own names, the workbook's finds "x" (a workbook name) or "Sheet1!x".</summary>
        internal Name Find(string name)
        {
            int bang = name.LastIndexOf('!');
            if (bang > 0)
            {
                Worksheet ws = _workbook.Worksheets.Find(name.Substring(0, bang));
                string shortName = name.Substring(bang + 1);
                return _all.FirstOrDefault(n => n.Sheet == ws && ws != null && string.Equals(n.ShortName, shortName, StringComparison.OrdinalIgnoreCase));
            }
            return _all.FirstOrDefault(n => n.Sheet == _sheet && string.Equals(n.ShortName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds (or replaces) a name by RefersTo (a Range or a formula) or by RefersToR1C1.</summary>
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null,
            object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null,
            object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            string name = (string)Name;
            if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, @"^[A-Za-z_\\][A-Za-z0-9_.\\?]*$") || Regex.IsMatch(name, @"^([A-Za-z]{1,3}\d+|[RrCc]\d*|[Rr]\d*[Cc]\d*)$"))
                throw Events.Error("The syntax of this name isn't correct.");
            string refersTo;
            Range range = RefersTo as Range;
            if (range != null)
                refersTo = "=" + Reference.QuoteSheet(range.Worksheet.Name) + "!" + range.get_Address();
            else if (RefersTo is string)
                refersTo = (string)RefersTo;
            else if (RefersToR1C1 is string)
                refersTo = Reference.R1C1ToA1((string)RefersToR1C1);
            else
                throw Events.Error("A name needs RefersTo or RefersToR1C1.");
            if (!refersTo.StartsWith("=")) refersTo = "=" + refersTo;
            // A quoted sheet name doubles each apostrophe inside it, as Excel requires.
            if (refersTo.StartsWith("='") && !Regex.IsMatch(refersTo, @"^='([^']|'')+'!"))
                throw Events.Error("There's a problem with this formula.");
            Name existing = Find(name);
            if (existing != null) _all.Remove(existing);
            Name n = new Name(_workbook, _sheet, name, refersTo, !(Visible is bool) || (bool)Visible);
            _all.Add(n);
            _workbook.Saved = false;
            return n;
        }

        internal void RemoveReferringTo(Worksheet sheet)
        {
            _all.RemoveAll(n => n.Sheet == sheet);
            foreach (Name n in _all.ToList())
            {
                Range r = null;
                try { r = n.RefersToRange; } catch { }
                if (r != null && r.Worksheet == sheet) n.RefersTo = "=#REF!";
            }
        }
    }

    /// <summary>Reads and writes A1 and R1C1 references.</summary>
    static class Reference
    {
        public static string ColumnLetters(int col)
        {
            string s = "";
            while (col > 0) { int m = (col - 1) % 26; s = (char)('A' + m) + s; col = (col - 1) / 26; }
            return s;
        }

        public static string A1(int row, int col) { return "$" + ColumnLetters(col) + "$" + row; }

        public static string QuoteSheet(string name)
        {
            return Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_.]*$") ? name : "'" + name.Replace("'", "''") + "'";
        }

        private static readonly Regex CellA1 = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)$");

        /// <summary>"Sheet1!$A$1:$B$2", "'My sheet'!A1" or "A1" (on defaultSheet); null when it is no reference.</summary>
        public static Range Parse(Workbook wb, Worksheet defaultSheet, string reference)
        {
            string addr = reference.Trim();
            Worksheet sheet = defaultSheet;
            int bang = addr.LastIndexOf('!');
            if (bang >= 0)
            {
                sheet = wb.Worksheets.Find(addr.Substring(0, bang).Replace("''", "'"));
                addr = addr.Substring(bang + 1);
            }
            if (sheet == null) return null;
            string[] parts = addr.Split(':');
            if (parts.Length > 2) return null;
            int[] rc = new int[4];
            for (int i = 0; i < parts.Length; i++)
            {
                Match m = CellA1.Match(parts[i]);
                if (!m.Success) return null;
                rc[2 * i] = int.Parse(m.Groups[2].Value);
                int col = 0;
                foreach (char ch in m.Groups[1].Value.ToUpperInvariant()) col = col * 26 + (ch - 'A' + 1);
                rc[2 * i + 1] = col;
            }
            if (parts.Length == 1) { rc[2] = rc[0]; rc[3] = rc[1]; }
            if (rc[0] < 1 || rc[1] < 1 || rc[2] > Worksheet.MaxRows || rc[3] > Worksheet.MaxColumns) return null;
            return new Range(sheet, Math.Min(rc[0], rc[2]), Math.Min(rc[1], rc[3]), Math.Max(rc[0], rc[2]), Math.Max(rc[1], rc[3]), RangeKind.Cells);
        }

        private static readonly Regex CellR1C1 = new Regex(@"R(\d+)C(\d+)", RegexOptions.IgnoreCase);

        /// <summary>"='Sheet'!R2C3:R5C3" becomes "='Sheet'!$C$2:$C$5"; a constant stays as it is.</summary>
        public static string R1C1ToA1(string formula)
        {
            // Only absolute RnCn pairs are rewritten. Relative forms such as R[1]C[2], or a bare R
            // or C, stay as they are, whereas Excel resolves them.
            return CellR1C1.Replace(formula, m => A1(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value)));
        }
    }

    public class AddIn
    {
        internal AddIn(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }
        public string Name { get { return System.IO.Path.GetFileName(FullName); } }
        public string Path { get { return System.IO.Path.GetDirectoryName(FullName); } }
        public bool Installed { get; set; }
        public string progID { get { return ""; } }
    }

    public class AddIns : IEnumerable
    {
        private readonly List<AddIn> _list = new List<AddIn>();

        public int Count { get { return _list.Count; } }
        public IEnumerator GetEnumerator() { return _list.ToList().GetEnumerator(); }

        /// <summary>An add-in by position or by name; one Excel does not list throws.</summary>
        public AddIn this[object Index]
        {
            get
            {
                if (Index is int) return _list[(int)Index - 1];
                AddIn a = _list.FirstOrDefault(x => string.Equals(x.Name, (string)Index, StringComparison.OrdinalIgnoreCase));
                if (a == null) throw Events.Error("Subscript out of range");
                return a;
            }
        }

        /// <summary>Registers an add-in file; a file that is not there throws.</summary>
        public AddIn Add(string Filename, object CopyFile = null)
        {
            if (!System.IO.File.Exists(Filename)) throw Events.Error("Add method of AddIns class failed: '" + Filename + "' could not be found.");
            AddIn a = new AddIn(System.IO.Path.GetFullPath(Filename));
            _list.Add(a);
            return a;
        }
    }

    public class Chart
    {
        public string Name { get; set; }
    }
}

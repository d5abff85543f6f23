using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using IronPython.Runtime;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    /// <summary>
    /// The data items of a worksheet, built from the defined names that belong to it and keyed by
    /// their Python names (EscapedDataItemName). A name with a ".rowindex" and/or ".colindex"
    /// range is a dictionary, a single cell is read and written live, any other range is a
    /// read-only list; ".dirn", ".rowindex.dirn" and ".colindex.dirn" ("Row" or "Column") say
    /// whether each item is a row or a column.
    /// </summary>
    public class ManagedDataItems
    {
        /// <summary>
        /// Names ending so are parts of another data item, not data items themselves.
        /// </summary>
        private static readonly string[] PartSuffixes = { ".rowindex", ".colindex", ".dirn", ".index", ".index2" };

        private Dictionary<string, Excel.Range> _singleCellRanges = new Dictionary<string, Excel.Range>();
        private PythonDictionary _lists = new PythonDictionary();
        private PythonDictionary _dictionaries = new PythonDictionary();

        /// <summary>
        /// Throws DataItemCreationException when a data item cannot be built from its ranges.
        /// </summary>
        public ManagedDataItems(Excel.Worksheet worksheet)
        {
            // The sheet's own names hide the workbook's names of the same name.
            Dictionary<string, Excel.Name> names = new Dictionary<string, Excel.Name>(StringComparer.OrdinalIgnoreCase);
            foreach (Excel.Name name in ((Excel.Workbook)worksheet.Parent).Names)
                if (name.Parent is Excel.Workbook)
                    names[name.NameLocal] = name;
            foreach (Excel.Name name in worksheet.Names)
                names[name.NameLocal.Substring(name.NameLocal.LastIndexOf('!') + 1)] = name;

            foreach (string name in names.Keys)
            {
                Excel.Range range = RangeOf(names, name);
                if (range == null || range.Worksheet != worksheet || PartSuffixes.Any(s => name.EndsWith(s, StringComparison.OrdinalIgnoreCase)))
                    continue;
                string pythonName = Globals.ThisAddIn.EscapedDataItemName(name);
                Excel.Range rowRange = RangeOf(names, name + ".rowindex");
                Excel.Range colRange = RangeOf(names, name + ".colindex");
                bool? rowIndexInColumns = InColumns(names, name + ".rowindex.dirn");
                bool? colIndexInColumns = InColumns(names, name + ".colindex.dirn");
                if (rowRange != null && colRange != null)
                    _dictionaries[pythonName] = new DoubleIndexedRangeDictionary(name, range, rowRange, rowIndexInColumns, colRange, colIndexInColumns, true, IndexedRangeDictionary.BadIndexOptions.ThrowError, null);
                else if (rowRange != null || colRange != null)
                    _dictionaries[pythonName] = new SingleIndexedRangeDictionary(name, range, rowRange, rowIndexInColumns, colRange, colIndexInColumns, true, IndexedRangeDictionary.BadIndexOptions.ThrowError, null);
                else if (range.Count == 1)
                    _singleCellRanges[pythonName] = range;
                else
                    _lists[pythonName] = CreateList(name, range, InColumns(names, name + ".dirn"));
            }
        }

        /// <summary>
        /// The range a name refers to, or null when there is no such name or it is a constant.
        /// </summary>
        private static Excel.Range RangeOf(Dictionary<string, Excel.Name> names, string name)
        {
            Excel.Name definedName;
            if (!names.TryGetValue(name, out definedName))
                return null;
            try
            {
                return definedName.RefersToRange;
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// True for a direction constant "Column", false for any other, null when there is none.
        /// </summary>
        private static bool? InColumns(Dictionary<string, Excel.Name> names, string name)
        {
            Excel.Name definedName;
            if (!names.TryGetValue(name, out definedName))
                return null;
            return string.Equals(definedName.RefersTo, "=\"Column\"", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Items are rows unless the direction says columns; a range of one row has its cells as
        /// items.
        /// </summary>
        private static NamedReadOnlyList CreateList(string name, Excel.Range range, bool? itemsInColumns)
        {
            NamedReadOnlyList list = new NamedReadOnlyList(range, name);
            EnumerableRange items = EnumerableRange.CreateEnumerableRange(range, "the data item '" + name + "'", false, itemsInColumns, range.Rows.Count == 1, true, false);
            items.ReadValuesFromSheet();
            foreach (object item in items)
                list.append(item);
            items.ReleaseCachedValues();
            return list;
        }

        /// <summary>
        /// Single-cell data items by Python name.
        /// </summary>
        public Dictionary<string, Excel.Range> SingleCellRanges
        {
            get { return _singleCellRanges; }
        }

        /// <summary>
        /// NamedReadOnlyLists by Python name.
        /// </summary>
        public PythonDictionary Lists
        {
            get { return _lists; }
        }

        /// <summary>
        /// IndexedRangeDictionaries by Python name.
        /// </summary>
        public PythonDictionary Dictionaries
        {
            get { return _dictionaries; }
        }

        /// <summary>
        /// A single cell's value (a set writes the cell), else the list or dictionary.
        /// </summary>
        public object this[string name]
        {
            get
            {
                Excel.Range range;
                if (_singleCellRanges.TryGetValue(name, out range))
                    return range.Value2;
                return _dictionaries.ContainsKey(name) ? _dictionaries[name] : _lists[name];
            }
            set
            {
                _singleCellRanges[name].Value2 = value;
            }
        }
    }
}

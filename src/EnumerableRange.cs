using System.Collections;
using System.Linq;
using IronPython.Runtime;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    /// <summary>
    /// A ManagedRange read as a sequence of items, each one column or one row of the range; an
    /// item of one cell is the cell's value, a longer one a PythonTuple of its cells. Items are
    /// read from and written to the cached values, so ReadValuesFromSheet or CreateNewValues
    /// must run first.
    /// </summary>
    public class EnumerableRange : ManagedRange, IEnumerable
    {
        private bool _itemsInColumns;
        private string _description;
        private bool _readOnly;
        private bool _checkValues;

        private EnumerableRange(Excel.Range range, bool holdInCache) : base(range, holdInCache) { }

        /// <summary>
        /// itemsInColumns says whether each item is a column (true) or a row (false); when it is
        /// null, defaultItemsInColumns decides. An index is readOnly: its items cannot be set. With
        /// checkValues, a value set other than null must be one the cells can hold
        /// (standardiseValue).
        /// </summary>
        public static EnumerableRange CreateEnumerableRange(Excel.Range range, string description, bool holdInCache, bool? itemsInColumns, bool defaultItemsInColumns, bool readOnly, bool checkValues)
        {
            EnumerableRange enumerableRange = new EnumerableRange(range, holdInCache);
            enumerableRange._itemsInColumns = itemsInColumns ?? defaultItemsInColumns;
            enumerableRange._description = description;
            enumerableRange._readOnly = readOnly;
            enumerableRange._checkValues = checkValues;
            return enumerableRange;
        }

        public int Count
        {
            get { return _itemsInColumns ? _range.Columns.Count : _range.Rows.Count; }
        }

        /// <summary>
        /// The number of cells in each item.
        /// </summary>
        public int TupleSize
        {
            get { return _itemsInColumns ? _range.Rows.Count : _range.Columns.Count; }
        }

        /// <summary>
        /// Item i (0-based); setting a tuple item takes a tuple of TupleSize values, or null to
        /// empty all its cells.
        /// </summary>
        public object this[int i]
        {
            get
            {
                if (TupleSize == 1)
                    return CellValue(i, 0);
                return new PythonTuple(Enumerable.Range(0, TupleSize).Select(k => CellValue(i, k)).ToArray());
            }
            set
            {
                if (_readOnly)
                    throw new DataItemRuntimeException("SolverStudio Error: The values of " + _description + " cannot be changed.");
                if (_checkValues && value != null && !standardiseValue(ref value))
                    throw new DataItemRuntimeException("SolverStudio Error: The value '" + value + "' cannot be stored in " + _description + ".");
                for (int k = 0; k < TupleSize; k++)
                {
                    object cellValue = value is PythonTuple ? ((PythonTuple)value)[k] : value;
                    if (_itemsInColumns)
                        this[k + 1, i + 1] = cellValue;
                    else
                        this[i + 1, k + 1] = cellValue;
                }
            }
        }

        private object CellValue(int i, int k)
        {
            return _itemsInColumns ? this[k + 1, i + 1] : this[i + 1, k + 1];
        }

        /// <summary>
        /// The cells of item i (0-based).
        /// </summary>
        public Excel.Range ItemRange(int i)
        {
            return _itemsInColumns ? _range.Columns[i + 1] : _range.Rows[i + 1];
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        /// <summary>
        /// True for an empty cell, or a tuple of empty cells.
        /// </summary>
        public static bool ItemIsNull(object item)
        {
            return item == null || (item is PythonTuple && ((PythonTuple)item).All(o => o == null));
        }

        /// <summary>
        /// A cell holds null, a string, a double or a bool; an int becomes a double. A tuple item
        /// takes a tuple of TupleSize such values, standardised into a new tuple.
        /// </summary>
        public bool standardiseValue(ref object value)
        {
            if (TupleSize == 1)
                return StandardiseCellValue(ref value);
            PythonTuple tuple = value as PythonTuple;
            if (tuple == null || tuple.Count != TupleSize)
                return false;
            object[] values = tuple.ToArray();
            for (int k = 0; k < values.Length; k++)
                if (!StandardiseCellValue(ref values[k]))
                    return false;
            value = new PythonTuple(values);
            return true;
        }

        private static bool StandardiseCellValue(ref object value)
        {
            if (value is int)
                value = (double)(int)value;
            return value == null || value is string || value is double || value is bool;
        }
    }
}

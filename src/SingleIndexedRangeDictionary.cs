/*
 * Maps each entry of a one-dimensional Excel data range to one index value, taken from the row
 * index range or, when there is none, from the column index range. The constructor wraps both
 * ranges, and CreateDictionaries pairs index and data by position. When each data entry spans
 * several cells (TupleSize > 1), no cells are recorded, so WriteToSheet refuses the write.
 * WriteBack re-reads the index and rebuilds the data range from the dictionary.
 */
using System;
using IronPython.Runtime;
using Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    public class SingleIndexedRangeDictionary : IndexedRangeDictionary
    {
        private EnumerableRange _data;
        private EnumerableRange _index;
        private bool _dataContainsTuples;


        public SingleIndexedRangeDictionary(string name, Range dataRange,
                          Range rowRange, bool? rowIndexInColumns,
                          Range colRange, bool? colIndexInColumns,
                          bool rowIndexIsFirstIndex, BadIndexOptions badIndexOption, object badIndexValue)
            : base(name, dataRange, rowRange, rowIndexInColumns, colRange, colIndexInColumns, rowIndexIsFirstIndex, badIndexOption, badIndexValue)
        {
            _data = EnumerableRange.CreateEnumerableRange(_dataRange, "the data item '" + _name + "'", false, _colRange != null, false, false, true);

            bool hasOnlyOneArray = false;

            // The row index range is used when given. The column index range is used only when
            // there is no row index range.
            if (rowRange != null)
            {
                _index = EnumerableRange.CreateEnumerableRange(rowRange, "the row index of data item '" + _name + "'", false, rowIndexInColumns, false, true, false);
            }
            else
            {
                _index = EnumerableRange.CreateEnumerableRange(colRange, "the column index of data item '" + _name + "'", false, colIndexInColumns, true, true, false);
            }

            // Each data entry spans more than one cell, so it cannot be updated through a single
            // cell.
            _dataContainsTuples = _data.TupleSize > 1;
            _readOnly = hasOnlyOneArray;

            CreateDictionaries();
        }

        protected void CreateDictionaries()
        {
            _index.ReadValuesFromSheet();
            _data.ReadValuesFromSheet();
            // One index value is needed per data value, so 5 index values against 4 data values
            // are rejected.
            if (_index.Count != _data.Count)
                throw new DataItemCreationException("SolverStudio Error: The index " + _index.Address + " for the data item '" + _name + "' has " + _index.Count.ToString() + " values, which makes it incompatible with this data (which has " + _data.Count.ToString() + " values).");

            // Both ranges are read with 0-based indexing here.
            for (int i = 0; i < _index.Count; i++)
            {
                object index = _index[i];
                object value = _data[i];
                // A blank index with a blank value is skipped, and a blank index next to a
                // non-blank value is an error.
                if (EnumerableRange.ItemIsNull(index))
                {
                    if (!EnumerableRange.ItemIsNull(value))
                    {
                        throw new DataItemCreationException("SolverStudio Error: The data item '"
                                            + _name + "' contains some values with empty index values.");
                    }
                }
                else
                {
                    // A repeated index would overwrite an earlier entry, so creation fails
                    // instead.
                    if (BaseDictionaryKeyExists(index))
                        throw new DataItemCreationException("SolverStudio Error: The data item '" + _name + "' contains multiple occurences of the index '" + index.ToString() + "'. Each index value can only occur once.");

                    AddToBaseDictionary(index, value);

                    if (!_dataContainsTuples)
                    {
                        if (!_useDelayedWrite)
                        {
                            // also store the cell as we'll need it to update values.
                            // but don't bother doing this when we're storing tuples; we'll have to rebuild by reading the values from Excel.
                            _dictCells[index] = _data.ItemRange(i);
                        }
                    }
                }

            }

            _data.DiscardCachedValues();
            _index.ReleaseCachedValues();
        }

        /// <summary>
        /// Immediate writes work only for single-cell values, because only those have a cell in
        /// _dictCells.
        /// </summary>
        protected override void WriteToSheet(object key, object value)
        {
            if (_dataContainsTuples)
                throw new NotImplementedException("Not implemented except for singletons.");

            _dictCells[key].Value2 = value;
        }

        /// <summary>
        /// Uses the rule of the data range, which may change the value through ref.
        /// </summary>
        protected override bool standardiseValue(ref object value)
        {
            return _data.standardiseValue(ref value);
        }

        public override void WriteBack()
        {
            // Does nothing unless something changed since the last write-back.
            if (!_dirty)
                return;

            // Called before the loop below assigns into _data.
            _data.CreateNewValues();

            // The index is re-read, so values are placed by the index values currently in the
            // sheet. Positions with a blank index or a key not in the dictionary are written as
            // empty.
            _index.ReadValuesFromSheet();
            for (int i = 0; i < _index.Count; i++)
            {
                object index = _index[i];
                if (EnumerableRange.ItemIsNull(index))
                {
                    _data[i] = null;
                }
                else
                {
                    object value;
                    if (this.BaseDictionaryTryGet(index, out value))
                    {
                        _data[i] = value;
                    }
                    else
                    {
                        _data[i] = null;
                    }
                }
            }

            // _dirty is cleared only after the write succeeds.
            _data.WriteBack();
            _dirty = false;

            _data.DiscardCachedValues();
            _index.ReleaseCachedValues();
        }

    }
}

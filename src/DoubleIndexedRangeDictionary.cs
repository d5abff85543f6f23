/*
 * Maps each pair of row index and column index of a two-dimensional Excel data block to that
 * cell's value, as a Python dictionary whose keys combine the two index values. The constructor
 * wraps the data range and the two index ranges, then CreateDictionaries reads all three from the
 * sheet, checks that their sizes agree and fills the base dictionary. _rowIndexIsFirstIndex sets
 * the order of the two parts in every key, both when building and when writing back. Changes made
 * from Python either go straight to a cell through _dictCells or set the dirty flag, in which case
 * WriteBack re-reads the indices and rewrites the whole block in one pass.
 */
using System;
using Microsoft.Office.Interop.Excel;
using IronPython.Runtime;

namespace SolverStudio
{
    public class DoubleIndexedRangeDictionary : IndexedRangeDictionary
    {
        /// <summary>
        /// Holds the data block, read with 1-based [row, column] indexing.
        /// </summary>
        protected ManagedRange _data;
        protected EnumerableRange _rowIndex;
        protected EnumerableRange _colIndex;

        public DoubleIndexedRangeDictionary(string name, Range dataRange,
                          Range rowRange, bool? rowIndexInColumns,
                          Range colRange, bool? colIndexInColumns,
                          bool rowIndexIsFirstIndex, BadIndexOptions badIndexOption, object badIndexValue)
            : base(name, dataRange, rowRange, rowIndexInColumns, colRange, colIndexInColumns, rowIndexIsFirstIndex, badIndexOption, badIndexValue)
        {
            _data = new ManagedRange(dataRange, false);
            // Row and column index ranges are built the same way except for the fifth argument.
            _rowIndex = EnumerableRange.CreateEnumerableRange(rowRange, "the row index of data item '" + _name + "'", false, rowIndexInColumns, false, true, false);
            _colIndex = EnumerableRange.CreateEnumerableRange(colRange, "the column index of data item '" + _name + "'", false, colIndexInColumns, true, true, false);
            CreateDictionaries();
        }

        protected void CreateDictionaries()
        {
            _data.ReadValuesFromSheet();
            _rowIndex.ReadValuesFromSheet();
            _colIndex.ReadValuesFromSheet();

            // The number of row index values must equal the number of data rows, so a 3-row block
            // with a 4-value row index is rejected.
            if (_rowIndex.Count != _data.Rows.Count)
            {
                if (_rowIndex == null)
                    throw new DataItemCreationException("SolverStudio Error: The data item '" + _name + "' (which has " + _data.Rows.Count.ToString() + " rows) has no row index specified.");
                else
                    throw new DataItemCreationException("SolverStudio Error: The row index " + _rowIndex.Address.ToString() + " for the data item '" + _name + "' has " + _rowIndex.Count.ToString() + " values, which makes it incompatible with this data (which has " + _data.Rows.Count.ToString() + " rows).");
            }

            // The same rule applies to columns: the column index needs one value per data column.
            if (_colIndex.Count != _data.Columns.Count)
            {
                if (_colIndex == null)
                    throw new DataItemCreationException("SolverStudio Error: The data item '" + _name + "' (which has " + _data.Columns.Count.ToString() + " columns) has no column index specified.");
                else
                    throw new DataItemCreationException("SolverStudio Error: The column index " + _colIndex.Address.ToString() + " for the data item '" + _name + "' has " + _colIndex.Count.ToString() + " values, which makes it incompatible with this data (which has " + _data.Columns.Count.ToString() + " columns).");
            }


            // i and j are incremented before use, so they are 1-based: the first row and column
            // read _data[1, 1] and Cells[1, 1].
            int i = 0;
            foreach (object o_row in _rowIndex)
            {
                i++;
                int j = 0;
                foreach (object o_col in _colIndex)
                {
                    j++;
                    // With row value "a" and column value "x", the key is built from ("a", "x")
                    // when the row index comes first and from ("x", "a") otherwise.
                    object finalKey = _rowIndexIsFirstIndex ? PythonHelp.Tupleise(o_row, o_col) : PythonHelp.Tupleise(o_col, o_row);
                    object value = _data[i, j];

                    // A blank row or column index is allowed only if the data cell is empty too,
                    // and such a cell gets no dictionary entry.
                    if (EnumerableRange.ItemIsNull(o_row) || EnumerableRange.ItemIsNull(o_col))
                    {
                        // row or column index is null. Should be no value in the data either
                        if (value != null)
                        {
                            throw new DataItemCreationException("SolverStudio Error: The cell " +
                                                _data.Cells[i, j].Address.ToString()
                                                + " in the data item '"
                                                + _name
                                                + "' is not empty, but is missing a row or column index value.");
                        }
                    }
                    else
                    {
                        // Two positions that produce the same combined key would overwrite each
                        // other, so creation fails instead.
                        if (BaseDictionaryKeyExists(finalKey))
                            throw new DataItemCreationException("SolverStudio Error: The data item '" + _name + "' contains multiple occurences of the index '" + finalKey.ToString() + "'. Each index value can only occur once.");

                        AddToBaseDictionary(finalKey, value);

                        // The cell is remembered only when writes go straight to the sheet,
                        // because WriteToSheet finds the target cell through _dictCells.
                        if (!_useDelayedWrite)
                        {
                            Range cell = _data.Cells[i, j];
                            _dictCells[finalKey] = cell;
                        }
                    }

                }

            }

            // Cached sheet values are dropped once the dictionary is built, and WriteBack reads
            // the indices again from the sheet.
            _data.DiscardCachedValues();
            _rowIndex.ReleaseCachedValues();
            _colIndex.ReleaseCachedValues();
        }

        /// <summary>
        /// Called by the base indexer setter when delayed writes are off. It relies on the
        /// _dictCells entry made in CreateDictionaries for this key.
        /// </summary>
        protected override void WriteToSheet(object key, object value)
        {
            _dictCells[key].Value2 = value;
        }

        /// <summary>
        /// Accepts null, string, double and int. The base setter rejects any other type with an
        /// error.
        /// </summary>
        protected override bool standardiseValue(ref object value)
        {
            return value == null || value is string || value is double || value is int;
        }

        /// <summary>
        /// Does nothing unless a value has changed since the last write-back.
        /// </summary>
        public override void WriteBack()
        {
            if (!_dirty)
                return;

            
            // Index values are re-read, so each value is placed by the index values currently in
            // the sheet.
            _rowIndex.ReadValuesFromSheet();
            _colIndex.ReadValuesFromSheet();

            // Called before the loop below assigns into _data.
            _data.CreateNewValues();

            // The loops are 0-based, so every write to _data adds 1 to fit its 1-based indexing;
            // for example, i = 0 and j = 2 write _data[1, 3].
            for (int i = 0; i < _rowIndex.Count; i++)
            {
                object index1 = _rowIndex[i];
                for (int j = 0; j < _colIndex.Count; j++)
                {
                    object index2 = _colIndex[j];
                    // A position with a missing index, or whose key is not in the dictionary, is
                    // written back as empty.
                    if (index1 == null || index2 == null)
                    {
                        _data[i + 1, j + 1] = null;
                    }
                    else
                    {
                        object finalKey = _rowIndexIsFirstIndex ? PythonHelp.Tupleise(index1, index2) : PythonHelp.Tupleise(index2, index1);
                        object value;
                        if (this.TryGetValue(finalKey, out value))
                        {
                            _data[i + 1, j + 1] = value;
                        }
                        else
                        {
                            _data[i + 1, j + 1] = null;
                        }
                    }
                }
            }

            // _dirty is cleared only after the write succeeds, so a failed write leaves the item
            // marked as changed.
            _data.WriteBack();
            _dirty = false;

            _data.DiscardCachedValues();
            _rowIndex.ReleaseCachedValues();
            _colIndex.ReleaseCachedValues();

        }
    }
}

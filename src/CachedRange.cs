/*
 * Keeps an in-memory copy of an Excel range's values as a 1-based two-dimensional array, filled
 * either from the sheet or as an empty array of the range's size. The indexer reads and writes
 * only that array, and any write marks it dirty. WriteBack pushes the whole array to the sheet in
 * one assignment, but only when it is dirty, and then clears the flag.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    public class CachedRange
    {
        /// <summary>
        /// FromSheet is 1, so NewValues is 2.
        /// </summary>
        public enum InitialiseData { FromSheet = 1, NewValues }
         

        protected Excel.Range _range;
        protected bool _cacheDirty;
        protected object[,] _cellValues;

        public CachedRange(Excel.Range range, InitialiseData initialiseData)
        {
            _range = range;
            _cacheDirty = false;
            _cellValues = null;

            switch (initialiseData)
            {
                case InitialiseData.FromSheet:
                    ReadValuesFromSheet();
                    break;
                case InitialiseData.NewValues:
                    CreateNewValues();
                    break;
                default:
                    break;
            }
        }

        private void ReadValuesFromSheet()
        {
            if (_cellValues == null)
            {
                _cellValues = ExcelUtilities.GetRangeValuesAsArray(_range);
                _cacheDirty = false;
            }
        }
        private void CreateNewValues()
        {
            if (_cellValues == null)
            {
                _cellValues = ExcelUtilities.CreateArrayForRange(_range);
                _cacheDirty = false;
            }
        }

        public virtual void DiscardCachedValues()
        {
            _cellValues = null;
        }

        public virtual void WriteBack()
        {
            // Does nothing after DiscardCachedValues or when no cell has been set since the last
            // write-back.
            if (_cellValues != null && _cacheDirty)
            {
                ExcelUtilities.WriteArrayIntoRange(_cellValues, _range);
                _cacheDirty = false;
            }
        }

        // accessors
        public object this[int row, int col]
        {
            get { return _cellValues[row, col]; }
            // Marks dirty even if the new value equals the old one.
            set { _cellValues[row, col] = value; _cacheDirty = true; }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    /// <summary>
    /// Maps index labels to single cells of a data range, so Python can read and write cells by
    /// label or by (row, col) position.
    /// </summary>
    public class IndexedExcelRange : IEnumerable
    {
        Excel.Range _dataRange;
        Dictionary<string, Excel.Range> _dictIndexToRange = new Dictionary<string, Excel.Range>();
        public IndexedExcelRange(Excel.Range dataRange, Excel.Range indexRange)
        {
            _dataRange = dataRange;
            CreateInternalDict(indexRange, null);
        }

        public IndexedExcelRange(Excel.Worksheet workSheet, string DefinedName)
        {
            _dictIndexToRange = new Dictionary<string, Excel.Range>();

            _dataRange = workSheet.get_Range(DefinedName);
            // The index ranges are found by the names "<DefinedName>.index" and
            // "<DefinedName>.index2"; the second may be missing, and is passed on but never read
            // when the map is built.
            Excel.Range indexRange = workSheet.get_Range(DefinedName + ".index");
            Excel.Range indexRange2 = null;
            try { indexRange2 = workSheet.get_Range(DefinedName + ".index2"); } catch (COMException) { }
            CreateInternalDict(indexRange, indexRange2);
        }

        public Dictionary<string, Excel.Range> IndexToRangeDict
        {
            get { return _dictIndexToRange; }
        }

        /// <summary>
        /// A one-row index pairs column ii of the index with cell (1, ii) of the data; any other
        /// shape pairs row ii with cell (ii, 1). The data range must be at least as long as the
        /// index.
        /// </summary>
        void CreateInternalDict(Excel.Range indexRange, Excel.Range indexRange2)
        {
            // we have a row range
            if (indexRange.Rows.Count == 1)
            {
                for(int ii = 1; ii <= indexRange.Columns.Count; ii++)
                {
                    // Labels are keyed by their text (a number 2 by "2", a blank cell by "").
                    // A repeated label keeps only its last cell.
                    string indexVal = Convert.ToString(indexRange.Cells[1,ii].Value2);
                    Excel.Range dataRowRange = _dataRange.Cells[1, ii];
                    _dictIndexToRange[indexVal] = dataRowRange;
                }
                return;
            }
            for (int ii = 1; ii <= indexRange.Rows.Count; ii++)
            {
                string indexVal = Convert.ToString(indexRange.Cells[ii, 1].Value2);
                Excel.Range dataRowRange = _dataRange.Cells[ii, 1];
                _dictIndexToRange[indexVal] = dataRowRange;
            }
        }

        // IronPython access to Array Members
        public object this[int index1, int index2]
        {
            get { return _dataRange.Cells[index1, index2].Value2; }
            set { _dataRange.Cells[index1, index2] = value;  }
        }

        // IronPython access to Dictionary Members
        public object this[string index]
        {
            get 
            {
                return _dictIndexToRange[index].Value2;
            }
            set
            {
                _dictIndexToRange[index].Value2 = value;
            }
        }

        /// <summary>
        /// For IronPython "len()" Function. To acies to Excel Range this must be 2 to match 
        /// the 2 dimensions.
        /// </summary>
        public int Length
        {
            get
            {
                // Always 2, whatever the size of the range, so that len() matches the two
                // dimensions.
                return 2;
            }
        }




        /// <summary>
        /// Iterating yields the index labels, not the cell values.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (string indexName in _dictIndexToRange.Keys)
                yield return indexName;
        }
    }
}

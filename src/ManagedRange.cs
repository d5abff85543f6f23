/*
 * Wraps an Excel range and reaches its values through a CachedRange from RangeMgr. Every
 * ManagedRange over the same full range name shares that one cache. ReadValuesFromSheet or
 * CreateNewValues must run before the indexer or WriteBack, which otherwise have no cache. If
 * RangeMgr already holds a live cache for the range, either call returns it unchanged, so
 * CreateNewValues does not clear values already loaded.
 */
using System;
using IronPython.Hosting;
using IronPython.Runtime;
using IronPython.Runtime.Types;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
namespace SolverStudio
{
    /// <summary>
    /// An Abstraction for a Range of Excel Data with local caching
    /// </summary>
    public class ManagedRange
    {
        protected CachedRange _cachedRange;
        protected Excel.Range _range;
        /// <summary>
        /// When false, RangeMgr keeps only a weak reference, so the shared cache can be collected
        /// once no ManagedRange holds it.
        /// </summary>
        private bool _holdInCache;

        public ManagedRange(Excel.Range range, bool holdInCache=true)
        {
            _range = range;
            _cachedRange = null;
            _holdInCache = holdInCache;
        }

        public void ReadValuesFromSheet()
        {
            _cachedRange = RangeMgr.GetCachedRange(_range, _holdInCache, CachedRange.InitialiseData.FromSheet);
        }

        public void CreateNewValues()
        {
            _cachedRange = RangeMgr.GetCachedRange(_range, _holdInCache, CachedRange.InitialiseData.NewValues);
        }

        public virtual void ReleaseCachedValues()
        {
            // Only this object's reference is dropped; a cache held strongly by RangeMgr keeps its
            // values and dirty state.
            _cachedRange = null;
        }

        public virtual void DiscardCachedValues()
        {
            _cachedRange = null;
        }

        public virtual void WriteBack()
        {
            // Writes the shared cache, including changes made through other ManagedRange objects
            // over the same range.
            _cachedRange.WriteBack();
        }

        // accessors
        public object this[int row, int col]
        {
            get { return _cachedRange[row, col]; }
            set { _cachedRange[row, col] = value; }
        }

        public Excel.Range CellRange(int row, int col)
        {
            // Reads the sheet directly, so values set through the indexer appear here only after
            // WriteBack.
            return _range.Cells[row, col];
        }

        public Excel.Range Range
        {
            get { return _range; }
        }

        public Excel.Range Rows
        {
            get { return _range.Rows; }
        }

        public Excel.Range Columns
        {
            get { return _range.Columns; }
        }

        public Excel.Range Cells
        {
            get { return _range.Cells; }
        }

        public string Address
        {
            get { return _range.get_Address(Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing); }
        }

    }
}

// PLACEHOLDER: to be written
using System.Collections;
using Excel = Microsoft.Office.Interop.Excel;
namespace SolverStudio
{
    public class EnumerableRange : ManagedRange, IEnumerable
    {
        public EnumerableRange(Excel.Range range) : base(range) { }
        public static EnumerableRange CreateEnumerableRange(Excel.Range range, string description, bool holdInCache, bool? itemsInColumns, bool defaultItemsInColumns, bool isIndex, bool isData) { throw new System.NotImplementedException(); }
        public int Count { get { throw new System.NotImplementedException(); } }
        public int TupleSize { get { throw new System.NotImplementedException(); } }
        public object this[int i] { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
        public Excel.Range ItemRange(int i) { throw new System.NotImplementedException(); }
        public static bool ItemIsNull(object item) { throw new System.NotImplementedException(); }
        public bool standardiseValue(ref object value) { throw new System.NotImplementedException(); }
        public IEnumerator GetEnumerator() { throw new System.NotImplementedException(); }
    }
}

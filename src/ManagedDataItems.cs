// PLACEHOLDER: to be written
namespace SolverStudio
{
    public class ManagedDataItems
    {
        public ManagedDataItems(Microsoft.Office.Interop.Excel.Worksheet worksheet) { throw new System.NotImplementedException(); }
        public object this[string name] { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
    }
}

// PLACEHOLDER: to be written
namespace SolverStudio
{
    public class ManagedDataItems
    {
        public object this[string name] { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
    }
}

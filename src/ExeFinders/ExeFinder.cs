// PLACEHOLDER: to be written
namespace SolverStudio.ExeFinders
{
    public class ExeFinder
    {
        public string FindExe(bool mustExist = true) { throw new System.NotImplementedException(); }
    }
}

// PLACEHOLDER: to be written
namespace SolverStudio
{
    public class InteractiveExe
    {
        public string SendCommandAndWaitForCompletion(string code, System.Action<string> outputHandler) { throw new System.NotImplementedException(); }
    }
}

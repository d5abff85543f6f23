// PLACEHOLDER: to be written
namespace SolverStudio.InteractiveExes
{
    public class InteractiveExes
    {
        public void AddInteractiveExeConfig(string name, string arguments, string exePath, string workingDirectory, string codeTemplate, string quitCommand, string startupCode, bool a, bool b, bool c, bool d) { throw new System.NotImplementedException(); }
        public InteractiveExe GetInteractiveExe(string name) { throw new System.NotImplementedException(); }
        public void ShutdownAll() { throw new System.NotImplementedException(); }
    }
}

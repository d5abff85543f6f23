// PLACEHOLDER: to be written
namespace SolverStudio
{
    public static class ExeRunner
    {
        public static string RunEXE_GetOutput(string exePath, string arguments, bool a, bool b, bool c, bool d, int timeoutMilliseconds, bool e) { throw new System.NotImplementedException(); }
        public static int RunEXE_GetExitCode(string exePath, string arguments, int timeoutMilliseconds) { throw new System.NotImplementedException(); }
    }
}

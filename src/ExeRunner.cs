using System.Diagnostics;
using System.Threading.Tasks;

namespace SolverStudio
{
    /// <summary>
    /// Runs an external program to its end, either reading what it writes or only its exit code.
    /// </summary>
    public static class ExeRunner
    {
        /// <summary>
        /// Returns what the program wrote to standard output, followed by its error output when
        /// includeErrorOutput is true. A timeoutMilliseconds of -1 waits without limit; past a
        /// limit the program is killed and the output so far returned, or ExeTimedOutException
        /// thrown when throwOnTimeout is true. A non-zero exit code throws SolverStudioException
        /// (with the output) only when throwOnNonZeroExitCode is true.
        /// </summary>
        public static string RunEXE_GetOutput(string exePath, string arguments, bool showWindow, bool includeErrorOutput,
            bool throwOnNonZeroExitCode, bool runInWorkingDirectory, int timeoutMilliseconds, bool throwOnTimeout)
        {
            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(exePath, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = !showWindow,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                if (runInWorkingDirectory)
                    p.StartInfo.WorkingDirectory = Globals.ThisAddIn.GetWorkingDirectory();
                p.Start();
                // Both streams are read at once, so a program filling one pipe cannot block.
                Task<string> output = p.StandardOutput.ReadToEndAsync();
                Task<string> errors = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(timeoutMilliseconds))
                {
                    p.Kill();
                    if (throwOnTimeout)
                        throw new ExeTimedOutException("'" + exePath + " " + arguments + "' did not finish within " + timeoutMilliseconds + " ms.");
                }
                p.WaitForExit();
                string text = output.Result + (includeErrorOutput ? errors.Result : "");
                if (throwOnNonZeroExitCode && p.ExitCode != 0)
                    throw new SolverStudioException("'" + exePath + " " + arguments + "' failed with exit code " + p.ExitCode + ":\n" + text);
                return text;
            }
        }

        /// <summary>
        /// Runs the program hidden and returns its exit code. Still running after
        /// timeoutMilliseconds, it is killed and ExeTimedOutException thrown.
        /// </summary>
        public static int RunEXE_GetExitCode(string exePath, string arguments, int timeoutMilliseconds)
        {
            using (Process p = Process.Start(new ProcessStartInfo(exePath, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                if (!p.WaitForExit(timeoutMilliseconds))
                {
                    p.Kill();
                    throw new ExeTimedOutException("'" + exePath + " " + arguments + "' did not finish within " + timeoutMilliseconds + " ms.");
                }
                return p.ExitCode;
            }
        }
    }
}

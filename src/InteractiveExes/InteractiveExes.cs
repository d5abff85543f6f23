using System.Collections.Generic;

namespace SolverStudio.InteractiveExes
{
    /// <summary>
    /// The interactive programs (interpreters kept running between commands), each configured
    /// once by name, started on first use and told to quit at shutdown.
    /// </summary>
    public class InteractiveExes
    {
        private readonly Dictionary<string, InteractiveExe> _exes = new Dictionary<string, InteractiveExe>();

        /// <summary>
        /// Configures the program called name, replacing (and quitting) any earlier one of that name.
        /// exePath null means the exe that the finder called name finds; workingDirectory null means
        /// the add-in's working directory. codeTemplate is code with a {0} that makes the program
        /// print {0} alone on a line; quitCommand ends it; startupCode, when not null, is sent
        /// after each start. showWindow gives it a console window, includeErrorOutput adds its
        /// error output to its output, echoCommands puts each command sent at the head of the
        /// output, startNow starts it here rather than at the first GetInteractiveExe.
        /// </summary>
        public void AddInteractiveExeConfig(string name, string arguments, string exePath, string workingDirectory, string codeTemplate,
            string quitCommand, string startupCode, bool showWindow, bool includeErrorOutput, bool echoCommands, bool startNow)
        {
            InteractiveExe old;
            if (_exes.TryGetValue(name, out old))
                old.Quit();
            _exes[name] = new InteractiveExe(name, arguments, exePath, workingDirectory, codeTemplate, quitCommand, startupCode,
                showWindow, includeErrorOutput, echoCommands);
            if (startNow)
                GetInteractiveExe(name);
        }

        /// <summary>
        /// The running program configured as name, started first when it is not running.
        /// </summary>
        public InteractiveExe GetInteractiveExe(string name)
        {
            InteractiveExe exe = _exes[name];
            if (!exe.IsRunning)
                exe.Start();
            return exe;
        }

        /// <summary>
        /// Sends each running program its quit command.
        /// </summary>
        public void ShutdownAll()
        {
            foreach (InteractiveExe exe in _exes.Values)
                exe.Quit();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace SolverStudio
{
    /// <summary>
    /// An interpreter kept running: commands go to its standard input, and the end of each is
    /// known when a marker printed after it comes back on its output.
    /// </summary>
    public class InteractiveExe
    {
        private readonly string _name, _arguments, _exePath, _workingDirectory, _codeTemplate, _quitCommand, _startupCode;
        private readonly bool _showWindow, _includeErrorOutput, _echoCommands;
        private Process _process;
        /// <summary>
        /// The output lines not yet taken by a command; null once the program's output has ended.
        /// </summary>
        private BlockingCollection<string> _lines;

        /// <summary>
        /// See InteractiveExes.AddInteractiveExeConfig.
        /// </summary>
        internal InteractiveExe(string name, string arguments, string exePath, string workingDirectory, string codeTemplate,
            string quitCommand, string startupCode, bool showWindow, bool includeErrorOutput, bool echoCommands)
        {
            _name = name;
            _arguments = arguments;
            _exePath = exePath;
            _workingDirectory = workingDirectory;
            _codeTemplate = codeTemplate;
            _quitCommand = quitCommand;
            _startupCode = startupCode;
            _showWindow = showWindow;
            _includeErrorOutput = includeErrorOutput;
            _echoCommands = echoCommands;
        }

        internal bool IsRunning
        {
            get { return _process != null && !_process.HasExited; }
        }

        /// <summary>
        /// Starts the program, with its output (and error output when asked) read line by line, then
        /// sends the startup code.
        /// </summary>
        internal void Start()
        {
            string exePath = _exePath ?? Globals.ThisAddIn.ExeFinders.All.First(f => f.Name == _name).FindExe(true);
            BlockingCollection<string> lines = _lines = new BlockingCollection<string>();
            _process = new Process();
            _process.StartInfo = new ProcessStartInfo(exePath, _arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = !_showWindow,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = _includeErrorOutput,
                WorkingDirectory = _workingDirectory ?? Globals.ThisAddIn.GetWorkingDirectory(),
            };
            _process.OutputDataReceived += (s, e) => lines.Add(e.Data);
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            _process.Start();
            _process.StandardInput.AutoFlush = true;
            _process.BeginOutputReadLine();
            if (_includeErrorOutput)
                _process.BeginErrorReadLine();
            if (_startupCode != null)
                SendCommandAndWaitForCompletion(_startupCode, null);
        }

        /// <summary>
        /// Sends the code, then the code template filled with a new marker, and waits for the
        /// marker to come back. Returns the output before it, each line also given to
        /// outputHandler when that is not null. Throws SolverStudioException if the program ends
        /// first.
        /// </summary>
        public string SendCommandAndWaitForCompletion(string code, Action<string> outputHandler)
        {
            string marker = "SolverStudioDone" + Guid.NewGuid().ToString("N");
            StringBuilder output = new StringBuilder();
            Action<string> add = line =>
            {
                output.AppendLine(line);
                if (outputHandler != null)
                    outputHandler(line);
            };
            if (_echoCommands)
                add(code);
            _process.StandardInput.WriteLine(code);
            _process.StandardInput.WriteLine(string.Format(_codeTemplate, marker));
            for (string line = _lines.Take(); line == null || line.Trim() != marker; line = _lines.Take())
            {
                if (line == null)
                    throw new SolverStudioException(_name + " ended before completing the command. Its output was:\n" + output);
                add(line);
            }
            return output.ToString();
        }

        /// <summary>
        /// Sends the quit command when the program is running.
        /// </summary>
        internal void Quit()
        {
            if (IsRunning)
                _process.StandardInput.WriteLine(_quitCommand);
        }
    }
}

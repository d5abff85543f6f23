using System;
using System.IO;

namespace SolverStudio.ExeFinders
{
    /// <summary>
    /// Finds one external program. The places it looks, in order: the path the user set for it in
    /// Settings, the environment variable SOLVERSTUDIO_&lt;name&gt; (the exe or its folder), the
    /// system path and the SolverStudio Solvers folders, and then either its registry keys and
    /// its folders in Program Files (and C:\) or, for a program that belongs with another, the
    /// place beside that one.
    /// </summary>
    public class ExeFinder
    {
        /// <summary>
        /// Registry key, under HKCU\Software\SolverStudio, holding one value per program: the path
        /// the user set in Settings.
        /// </summary>
        private const string UserPathsKeyName = "ExePaths";

        /// <summary>
        /// Shown in Settings; also names the user's setting, the environment variable and the
        /// interactive exe configuration that this finder serves.
        /// </summary>
        public readonly string Name;
        public readonly string ExeName;
        /// <summary>
        /// Folder search pattern (e.g. "GAMS*") tried in Program Files and C:\, whose whole tree is
        /// searched for the exe.
        /// </summary>
        private readonly string _programFilesFolders;
        private readonly string _registryPath1;
        private readonly string _registryPath2;
        /// <summary>
        /// For a program found beside another: what that place is, for the message, and how to
        /// look there (null when not found).
        /// </summary>
        private readonly string _besideWhat;
        private readonly Func<string> _findBeside;

        public ExeFinder(string name, string exeName, string programFilesFolders, string registryPath1 = null, string registryPath2 = null)
        {
            Name = name;
            ExeName = exeName;
            _programFilesFolders = programFilesFolders;
            _registryPath1 = registryPath1;
            _registryPath2 = registryPath2;
        }

        public ExeFinder(string name, string exeName, string besideWhat, Func<string> findBeside)
        {
            Name = name;
            ExeName = exeName;
            _besideWhat = besideWhat;
            _findBeside = findBeside;
        }

        /// <summary>
        /// The path the user set in Settings, "" for none. Read afresh by every FindExe, so a change
        /// counts at once.
        /// </summary>
        public string UserPath
        {
            get { return (string)Globals.ThisAddIn.GetRegistrySetting(UserPathsKeyName, Name, ""); }
            set { Globals.ThisAddIn.SetRegistrySetting(UserPathsKeyName, Name, value); }
        }

        private string EnvironmentVariable
        {
            get { return "SOLVERSTUDIO_" + Name.Replace(" ", "").ToUpperInvariant(); }
        }

        /// <summary>
        /// The first existing exe in the order above; null when there is none, unless mustExist,
        /// which throws SupportItemNotFoundException naming the places tried.
        /// </summary>
        public string FindExe(bool mustExist = true)
        {
            ThisAddIn addIn = Globals.ThisAddIn;
            string userPath = UserPath;
            if (File.Exists(userPath))
                return userPath;
            string path = addIn.CheckSSEnvPath(EnvironmentVariable, ExeName)
                ?? addIn.FindPathForSolver(ExeName, null, false)
                ?? (_findBeside != null ? _findBeside()
                    : addIn.FindFileInExeSubDirectory(ExeName, _programFilesFolders, false, SearchOption.AllDirectories,
                        SearchOption.TopDirectoryOnly, _registryPath1, _registryPath2));
            if (path == null && mustExist)
                throw new SupportItemNotFoundException("Unable to locate " + Name + " ('" + ExeName + "') after checking the path set in SolverStudio's Settings ('" + userPath +
                    "'), the environment variable " + EnvironmentVariable + ", the system path, the SolverStudio Solvers folders and " +
                    (_findBeside != null ? _besideWhat : "the registry and the folders '" + _programFilesFolders + "' in Program Files and C:\\") + ".");
            return path;
        }
    }
}

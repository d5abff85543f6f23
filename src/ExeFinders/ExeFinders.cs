namespace SolverStudio.ExeFinders
{
    /// <summary>
    /// The finders of the external programs SolverStudio uses.
    /// </summary>
    public class ExeFinders
    {
        public ExeFinder AMPLExeFinder, StudentAMPLExeFinder, PyomoExeFinder, IPyWExeFinder, GLPSolExeFinder, CMPLExeFinder, CPythonExeFinder, GurobiExeFinder, GAMSExeFinder, GAMSIDEExeFinder, JuliaExeFinder;
        /// <summary>
        /// Every finder, in the order Settings lists them.
        /// </summary>
        public readonly ExeFinder[] All;

        public ExeFinders()
        {
            const string gamsLocation = @"\Software\Classes\gams.location";
            AMPLExeFinder = new ExeFinder("AMPL", "ampl.exe", "AMPL*");
            // The AMPL that comes with SolverStudio, in its AMPL support folder
            StudentAMPLExeFinder = new ExeFinder("Student AMPL", "ampl.exe", "SolverStudio's AMPL folder",
                () => Globals.ThisAddIn.LocateSupportFile(new string[] { "AMPL", "ampl.exe" }, false));
            GLPSolExeFinder = new ExeFinder("GLPSol", "glpsol.exe", "glpk*");
            CMPLExeFinder = new ExeFinder("CMPL", "cmpl.exe", "Cmpl*");
            GurobiExeFinder = new ExeFinder("Gurobi", "gurobi_cl.exe", "gurobi*");
            GAMSExeFinder = new ExeFinder("GAMS", "gams.exe", "GAMS*", "HKEY_CURRENT_USER" + gamsLocation, "HKEY_LOCAL_MACHINE" + gamsLocation);
            GAMSIDEExeFinder = new ExeFinder("GAMS IDE", "gamside.exe", "the folder of GAMS", () => Beside(GAMSExeFinder, "gamside.exe"));
            CPythonExeFinder = new ExeFinder("Python", "python.exe", "Python*");
            PyomoExeFinder = new ExeFinder("Pyomo", "pyomo.exe", "the Scripts folder of Python", () => Beside(CPythonExeFinder, @"Scripts\pyomo.exe"));
            IPyWExeFinder = new ExeFinder("IronPython", "ipyw.exe", "IronPython*");
            JuliaExeFinder = new ExeFinder("Julia", "julia.exe", "Julia*");
            All = new ExeFinder[] { AMPLExeFinder, StudentAMPLExeFinder, GLPSolExeFinder, CMPLExeFinder, GurobiExeFinder, GAMSExeFinder, GAMSIDEExeFinder,
                CPythonExeFinder, PyomoExeFinder, IPyWExeFinder, JuliaExeFinder };
        }

        /// <summary>
        /// The file at relativePath from the folder of the exe that finder finds; null when either
        /// is missing.
        /// </summary>
        private static string Beside(ExeFinder finder, string relativePath)
        {
            string exePath = finder.FindExe(false);
            return exePath == null ? null : Globals.ThisAddIn.GetFileInSameDirectory(exePath, relativePath, false);
        }
    }
}

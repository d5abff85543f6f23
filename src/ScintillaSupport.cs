using System;

namespace SolverStudio
{
    #region Internal Scintilla Support Class

    /// <summary>
    /// This class holds the correct library name of Scintilla and the native methods
    /// we need to invoke Scintilla
    /// </summary>
    static class ScintillaSupport
    {
        //*******************************************************************
        /// <summary>
        /// Loads the specified module into the address space of the calling process. 
        /// The specified module may cause other modules to be loaded.
        /// </summary>
        public static IntPtr LoadLibrary(string lpFileName)
        {
            // Returns IntPtr.Zero when the module cannot be loaded; callers must check for that
            // before using the handle.
            return NativeMethods.LoadLibrary(lpFileName);
        }


        //*******************************************************************
        // Constant
        //*******************************************************************
        public static string ScintillaModuleName = (IntPtr.Size == 4) ? "SciLexer.dll" : "SciLexer64.dll";
    }

    #endregion
}

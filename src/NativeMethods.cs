using System;
using System.Runtime.InteropServices;

namespace SolverStudio
{
    /// <summary>
    /// Windows API functions called through P/Invoke (Windows only).
    /// </summary>
    static class NativeMethods
    {
        /// <summary>
        /// Loads the module into the process; IntPtr.Zero when it cannot be loaded.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);
    }
}

using System;
using System.IO;
using Microsoft.Win32;

namespace SolverStudio
{
    /// <summary>
    /// Where the add-in was installed, as VSTO registered it.
    /// </summary>
    public static class InstallTools
    {
        /// <summary>
        /// VSTO's registry entry for the add-in, for the user or for all users.
        /// </summary>
        private const string AddInKey = @"Software\Microsoft\Office\Excel\Addins\SolverStudio";

        /// <summary>
        /// The folder of the add-in's registered manifest (the "Manifest" value, a URI that may end
        /// in "|vstolocal"); the assembly's own folder when the add-in is not registered, as when
        /// it runs from a build.
        /// </summary>
        public static string VSTORegistryPath
        {
            get
            {
                string manifest = (string)(Registry.GetValue(@"HKEY_CURRENT_USER\" + AddInKey, "Manifest", null)
                    ?? Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + AddInKey, "Manifest", null));
                if (string.IsNullOrEmpty(manifest))
                    return Globals.ThisAddIn.AssemblyCodeBasePath;
                return Path.GetDirectoryName(new Uri(manifest.Split('|')[0]).LocalPath);
            }
        }
    }
}

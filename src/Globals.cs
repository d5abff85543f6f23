namespace SolverStudio
{
    /// <summary>
    /// VSTO's generated access point: the running add-in, set when the host initialises it.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        /// <summary>
        /// The add-in's ribbon, set when the host asks the add-in for it.
        /// </summary>
        internal static SolverStudioRibbon Ribbon { get; set; }
    }
}

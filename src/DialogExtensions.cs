using System;
using System.Windows.Forms;

namespace SolverStudio
{
    /// <summary>
    /// Shows the add-in's dialogs modally over Excel's main window.
    /// </summary>
    public static class DialogExtensions
    {
        /// <summary>
        /// Excel's window (Application.Hwnd) is the owner, so the dialog stays in front of Excel
        /// and blocks it until closed.
        /// </summary>
        public static DialogResult ShowDialogWithExcelAsParent(this Form form)
        {
            IntPtr hwnd = new IntPtr(Globals.ThisAddIn.Application.Hwnd);
            return form.ShowDialog(new NativeWindowHandle(hwnd));
        }

        /// <summary>
        /// Wraps a window handle as the owner that ShowDialog takes.
        /// </summary>
        private class NativeWindowHandle : IWin32Window
        {
            public NativeWindowHandle(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; private set; }
        }
    }
}

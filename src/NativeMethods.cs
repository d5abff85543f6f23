// PLACEHOLDER: to be written
namespace SolverStudio
{
    static class NativeMethods
    {
        public static System.IntPtr LoadLibrary(string lpFileName) { throw new System.NotImplementedException(); }
    }
}

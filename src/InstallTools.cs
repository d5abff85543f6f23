// PLACEHOLDER: to be written
namespace SolverStudio
{
    public static class InstallTools
    {
        public static string VSTORegistryPath { get { throw new System.NotImplementedException(); } }
    }
}

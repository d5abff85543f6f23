// PLACEHOLDER: to be written
namespace SolverStudio.ExeFinders
{
    public class ExeFinders
    {
        public ExeFinder AMPLExeFinder, StudentAMPLExeFinder, PyomoExeFinder, IPyWExeFinder, GLPSolExeFinder, CMPLExeFinder, CPythonExeFinder, GurobiExeFinder, GAMSExeFinder, GAMSIDEExeFinder, JuliaExeFinder;
    }
}

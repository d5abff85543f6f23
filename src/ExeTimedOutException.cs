// PLACEHOLDER: to be written
namespace SolverStudio
{
    public class ExeTimedOutException : SolverStudioException { }
}

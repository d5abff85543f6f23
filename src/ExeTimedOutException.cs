using System;

namespace SolverStudio
{
    /// <summary>
    /// Thrown by ExeRunner when a program is still running at the end of the time it was given.
    /// </summary>
    [Serializable]
    public class ExeTimedOutException : SolverStudioException
    {
        public ExeTimedOutException(string message) : base(message) { }
    }
}

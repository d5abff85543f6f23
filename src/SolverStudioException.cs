/*
 * Defines a small exception hierarchy in which three data-item exceptions all derive from
 * SolverStudioException, so a single catch of the base type handles any of them. Each type offers
 * only the three usual constructors, and the inner-exception overload keeps the underlying failure
 * attached.
 */
using System;

namespace SolverStudio
{
    [Serializable]
    public class SolverStudioException : Exception
    {
        public SolverStudioException() { }
        public SolverStudioException(string message) : base(message) { }
        public SolverStudioException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Each subclass adds no members, so a handler can tell the kinds apart only by catching the
    /// specific type.
    /// </summary>
    [Serializable]
    public class DataItemCreationException : SolverStudioException
    {
        public DataItemCreationException() { }
        public DataItemCreationException(string message) : base(message) { }
        public DataItemCreationException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    public class DataItemWriteException : SolverStudioException
    {
        public DataItemWriteException() { }
        public DataItemWriteException(string message) : base(message) { }
        public DataItemWriteException(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    public class DataItemRuntimeException : SolverStudioException
    {
        public DataItemRuntimeException() { }
        public DataItemRuntimeException(string message) : base(message) { }
        public DataItemRuntimeException(string message, Exception inner) : base(message, inner) { }
    }
}

/*
 * Wraps one value of any type as event data, fixed at construction.
 */
using System;

namespace SolverStudio
{
    public class MyEvtArgs<T> : EventArgs 
    {
        public MyEvtArgs(T value) {
            Value = value;
        }

        public T Value { get; private set; }
    }
}

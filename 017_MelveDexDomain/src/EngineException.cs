/*
 * Common base for the domain exceptions, so one catch of EngineException handles every exception
 * type derived from it.
 */
using System;

namespace MelveDex.Domain
{
    public class EngineException : Exception
    {
        public EngineException() : base() { }
        public EngineException(string message) : base(message) { }
        public EngineException(string message, Exception inner) : base(message, inner) { }
    }
}

/*
 * Common base exception for the configuration error types; it carries only a message.
 */
using System;

namespace GarvoTo.Exceptions
{
    public class CashierException : Exception
    {
        public CashierException(string message) : base(message) { }
    }
}

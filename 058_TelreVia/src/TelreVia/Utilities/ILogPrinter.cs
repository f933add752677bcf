/*
 * Declares a callback that receives a log message and the console colour to print it in.
 */
using System;

namespace TelreVia.Utilities
{
    public delegate void ILogPrinter(string message, ConsoleColor color);
}

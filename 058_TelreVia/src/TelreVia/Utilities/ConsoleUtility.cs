/*
 * Writes colored messages to the console and forwards each one, with its color, to an optional
 * printer registered through InitLogPrinter. The color helpers all route through WriteLine.
 */
using System;

namespace TelreVia.Utilities
{
    public static class ConsoleUtility
    {
        /// <summary>
        /// Set by InitLogPrinter, which replaces any earlier printer. While it is null, messages go
        /// only to the console.
        /// </summary>
        static ILogPrinter iPrinter;
        public static void InitLogPrinter(ILogPrinter printer)
        {
            iPrinter = printer;
        }


        public static void WriteLine(string message, ConsoleColor color = ConsoleColor.White)
        {
            try
            {
                System.Console.ForegroundColor = color;
                Console.WriteLine(message);
                // Resets the color to White, not to the color that was in effect before the call.
                System.Console.ForegroundColor = ConsoleColor.White;
            }
            catch (Exception ex)
            {
            }
            // Runs even when console output threw, because that exception is swallowed above.
            iPrinter?.Invoke(message, color);
        }

        public static void Green(string message)
        {
            WriteLine(message, ConsoleColor.Green);
        }
        public static void Yellow(string message)
        {
            WriteLine(message, ConsoleColor.Yellow);
        }
        public static void DarkYellow(string message)
        {
            WriteLine(message, ConsoleColor.DarkYellow);
        }
        public static void Red(string message)
        {
            WriteLine(message, ConsoleColor.Red);
        }
        public static void Cyan(string message)
        {
           WriteLine(message, ConsoleColor.Cyan);
        }
    }
}

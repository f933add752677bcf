/*
 * Translates a console color into a System.Drawing color, so that messages colored for the console
 * can be shown elsewhere in a matching color.
 */
using System;
using System.Drawing;

namespace TelreVia.Utilities
{
    public static class ConsoleColorExtension
    {
        public static Color ToColor(this ConsoleColor consoleColor)
        {
            switch (consoleColor)
            {
                // Most cases map to the color of the same name. The exceptions are Black, which
                // yields White; DarkYellow, which yields Orange; and Green, which yields
                // LimeGreen.
                case ConsoleColor.Black:
                    return Color.White;
                case ConsoleColor.DarkBlue:
                    return Color.DarkBlue;
                case ConsoleColor.DarkGreen:
                    return Color.DarkGreen;
                case ConsoleColor.DarkCyan:
                    return Color.DarkCyan;
                case ConsoleColor.DarkRed:
                    return Color.DarkRed;
                case ConsoleColor.DarkMagenta:
                    return Color.DarkMagenta;
                case ConsoleColor.DarkYellow:
                    return Color.Orange;
                case ConsoleColor.Gray:
                    return Color.Gray;
                case ConsoleColor.DarkGray:
                    return Color.DarkGray;
                case ConsoleColor.Blue:
                    return Color.Blue;
                case ConsoleColor.Green:
                    return Color.LimeGreen;
                case ConsoleColor.Cyan:
                    return Color.Cyan;
                case ConsoleColor.Red:
                    return Color.Red;
                case ConsoleColor.Magenta:
                    return Color.Magenta;
                case ConsoleColor.Yellow:
                    return Color.Yellow;
                case ConsoleColor.White:
                    return Color.White;
                // All sixteen named ConsoleColor values have cases, so this branch is reached only
                // by numeric values outside them, for example (ConsoleColor)99.
                default:
                    return Color.White; // default to white for unrecognized colors
            }
        }

    }
}

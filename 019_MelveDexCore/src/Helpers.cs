/*
 * Returns a random integer as a string; for numberOfDigits 4 it is drawn from 1000 up to, but
 * excluding, 9999.
 */
using System;

namespace MelveDex.Core
{
    public class Helpers
    {
        public static string GetRandomDigits(uint numberOfDigits)
        {
            var rd = new Random();
            var numberFrom = (int)(Math.Pow(10, numberOfDigits - 1));
            var numberTo = (int)(Math.Pow(10, numberOfDigits)-1);
            return rd.Next(numberFrom, numberTo).ToString();
        }
    }
}

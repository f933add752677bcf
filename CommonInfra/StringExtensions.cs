// CommonInfra string helpers that no folder holds, written from their callers (MX.Models.SecDB).
using System.IO;

namespace CommonInfra
{
    public static class StringExtensions
    {
        /// <summary>True when the text names a file with its folder (a rooted path), not a bare name.</summary>
        public static bool IsFullFileName(this string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName) && Path.IsPathRooted(fileName) && !string.IsNullOrEmpty(Path.GetFileName(fileName));
        }
    }
}

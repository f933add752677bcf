/*
 * Reads whole text files, either from disk or from resources embedded in the executing assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace TelreVia.Utilities
{
    public static class FileUtility
    {
        /// <summary>
        /// Exceptions such as FileNotFoundException propagate to the caller;
        /// ConfigUtility.GetConfig catches that one to report a missing config file.
        /// </summary>
        public static string ReadFile(string filePath)
        {
            string text;
            using (var streamReader = new StreamReader(filePath))
            {
                text = streamReader.ReadToEnd();
            }
            return text;
        }

        public static string ReadFileFromAssembly(string fileName)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // fileName must be the full manifest resource name. An unknown name gives a null
                // stream and so a null result.
                using (Stream stream = assembly.GetManifestResourceStream(fileName))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }

                    return null;
                }
            }
            catch (Exception ex)
            {
                // Handle exceptions
                Console.WriteLine("Error reading JSON file: " + ex.Message);
                // Any failure is printed to the console and returned as null, the same result as a
                // missing resource.
                return null;
            }
        }
    }
}

using System.Reflection;

namespace GarvoTo.Utilities
{
    /// <summary>
    /// The version utility.
    /// </summary>
    public static class VersionUtility
    {
        /// <summary>
        /// The get build version.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetBuildVersion()
        {
            // Reports the version of the assembly holding this class, not the host application's,
            // so a host with its own version number still gets this library's.
            var assembly = Assembly.GetExecutingAssembly();
            var version = assembly.GetName().Version;
            // Formats all four parts, such as 1.2.0.0.
            return version.ToString();
        }
    }
}

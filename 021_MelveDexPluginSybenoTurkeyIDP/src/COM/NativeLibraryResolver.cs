using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    /// <summary>
    /// The terminal library is declared by its Windows path; on other systems it is loaded from beside this
    /// assembly under the platform's name (libImpProDLL.so).
    /// </summary>
    internal static class NativeLibraryResolver
    {
        [ModuleInitializer]
        internal static void Register()
        {
            NativeLibrary.SetDllImportResolver(typeof(NativeLibraryResolver).Assembly, Resolve);
        }

        private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (OperatingSystem.IsWindows() || !libraryName.EndsWith("ImpProDLL.dll", StringComparison.OrdinalIgnoreCase))
            {
                return IntPtr.Zero;
            }
            var path = Path.Combine(Path.GetDirectoryName(assembly.Location) ?? string.Empty, "libImpProDLL.so");
            return NativeLibrary.TryLoad(path, out var handle) ? handle : IntPtr.Zero;
        }
    }
}

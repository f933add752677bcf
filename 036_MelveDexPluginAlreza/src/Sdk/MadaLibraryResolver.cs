// Points the wrapper's DllImport of the Mada API library, declared at its fixed Windows install path,
// at the library beside this assembly where that path does not exist (on Linux: libmadaapi.so, the
// replacement in stubs/MadaApi that this project builds with gcc).
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelveDex.Plugin.Alreza.Sdk
{
    internal static class MadaLibraryResolver
    {
        [ModuleInitializer]
        internal static void Register()
        {
            NativeLibrary.SetDllImportResolver(typeof(MadaLibraryResolver).Assembly, Resolve);
        }

        private static System.IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (!libraryName.EndsWith("madaapi_v1_9.dll") || File.Exists(libraryName))
            {
                return System.IntPtr.Zero;
            }

            var beside = Path.Combine(Path.GetDirectoryName(assembly.Location), "libmadaapi.so");
            return File.Exists(beside) ? NativeLibrary.Load(beside) : System.IntPtr.Zero;
        }
    }
}

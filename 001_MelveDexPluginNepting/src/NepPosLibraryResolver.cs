// Points the DllImports of NeptingDLL, declared at the library's fixed Windows install path, at the
// library in the install folder that NeptingDLL's check looks in (NeptingDLL.InstallFolder). On Linux
// that is the folder named by MELVEDEX_NEPPOSDLL_DIR, holding NepPosDLL32.dll: the replacement in
// stubs/NepPosDLL, which this project builds with gcc and copies into NepPosDLL/ beside the plugin.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelveDex.Plugin.Nepting
{
    internal static class NepPosLibraryResolver
    {
        [ModuleInitializer]
        internal static void Register()
        {
            NativeLibrary.SetDllImportResolver(typeof(NepPosLibraryResolver).Assembly, Resolve);
        }

        private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (libraryName != NeptingDLL.NEPTING_DLL || !File.Exists(NeptingDLL.InstalledLibrary))
            {
                return IntPtr.Zero;
            }
            return NativeLibrary.Load(Path.GetFullPath(NeptingDLL.InstalledLibrary));
        }
    }
}

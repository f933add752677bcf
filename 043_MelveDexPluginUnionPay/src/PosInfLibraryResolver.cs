// Points DAL's DllImport of the terminal library, declared at its fixed Windows install path, at the
// library beside this assembly where that path does not exist (on Linux: libposinf.so, the
// replacement in stubs/PosInf that this project builds with gcc).
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelveDex.Plugin.UnionPay
{
	internal static class PosInfLibraryResolver
	{
		[ModuleInitializer]
		internal static void Register()
		{
			NativeLibrary.SetDllImportResolver(typeof(PosInfLibraryResolver).Assembly, Resolve);
		}

		private static System.IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
		{
			if (!libraryName.EndsWith("posinf.dll") || File.Exists(libraryName))
			{
				return System.IntPtr.Zero;
			}

			var beside = Path.Combine(Path.GetDirectoryName(assembly.Location), "libposinf.so");
			return File.Exists(beside) ? NativeLibrary.Load(beside) : System.IntPtr.Zero;
		}
	}
}

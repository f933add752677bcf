/*
 * Declares the native bankall entry point in posinf.dll under a fixed folder, plus a check that
 * this folder exists before use.
 */
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using MelveDex.Domain;

namespace MelveDex.Plugin.UnionPay
{
	internal class DAL
	{
		public const string GMCLocation = "C:\\MelveDex\\gmc";

		public const string Encoding = "gb2312";

		[DllImport(GMCLocation + "\\posinf.dll", EntryPoint = "bankall", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern int bankall(char[] request, byte[] response);

		public static bool CheckSetup(PluginLogger pluginLogger)
		{
			// Only the folder is checked, not posinf.dll itself; returning false makes InitAsync
			// mark the connection Inactive.
			if (!Directory.Exists(GMCLocation))
			{
				pluginLogger.Log(LoggingLevel.ERROR, "GMC Folder is not in C:\\MelveDex. Please install the GMC Folder in to the correct path.");
				return false;
			}
			return true;
		}
	}
}

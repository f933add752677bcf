using System;
using System.IO;
using System.Runtime.InteropServices;
using MelveDex.Domain;

namespace MelveDex.Plugin.Nepting
{
    /// <summary>
    /// The native library is loaded from a fixed absolute path. The constructor checks that it
    /// exists so that a missing file fails clearly here instead of at the first P/Invoke call.
    /// </summary>
    internal class NeptingDLL
    {
        /// <summary>
        /// DllImport needs a compile-time constant, so this path cannot come from settings.
        /// </summary>
        public const string NEPTING_DLL = @"C:\MelveDex\NepPosDLL\NepPosDLL32.dll";
        /// <summary>
        /// The install folder the check looks in: the folder named by MELVEDEX_NEPPOSDLL_DIR, else the fixed
        /// folder above. NepPosLibraryResolver loads the library from this same folder.
        /// </summary>
        public static string InstallFolder => Environment.GetEnvironmentVariable("MELVEDEX_NEPPOSDLL_DIR") ?? @"C:\MelveDex\NepPosDLL";
        public static string InstalledLibrary => Path.Combine(InstallFolder, "NepPosDLL32.dll");
        private readonly IPluginLogger _pluginLogger;

        public NeptingDLL(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            CheckNeptingSetup(InstalledLibrary);
        }
        void CheckNeptingSetup(string neptingDll)
        {
            // Check if the dll exist
            if (!Directory.Exists(InstallFolder) || !File.Exists(neptingDll))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Nepting dll does not exist in path: " + neptingDll);
                // Thrown from the constructor, so no NeptingSDK can be built on a machine without
                // the library.
                throw new ArgumentException(@"The NepPosDLL folder must be placed at C:\MelveDex and the " + neptingDll + " must exist.");
            }
        }
        #region Nepting DLL Methods
        // Standard Classic Eft Tansaction
        [DllImport(NEPTING_DLL, EntryPoint = "doTransaction", SetLastError = true)]
        public static extern int doTransaction(string eftAddress, string Type, string Amount, string currencyCode, string posNumber, string merchantTransactionId, string eftNumber);
        // Simple Communication check with Eft Terminal
        [DllImport(NEPTING_DLL, EntryPoint = "doPing", SetLastError = true)]
        public static extern int doPing(string eftAddress);
        // Standard Eft Login operation
        [DllImport(NEPTING_DLL, EntryPoint = "doLogin", SetLastError = true)]
        public static extern int doLogin(string eftAddress, string user, string password, string url, string merchantCode, string posNumber);
        // NepLib initialize method
        [DllImport(NEPTING_DLL, EntryPoint = "InitNepLib", SetLastError = true)]
        public static extern int InitNepLib(string eftAdress);
        // NepLib close method
        [DllImport(NEPTING_DLL, EntryPoint = "CloseNepLib", SetLastError = true)]
        public static extern int CloseNepLib();
        // Getting the number of COM Ports available if system have
        [DllImport(NEPTING_DLL, EntryPoint = "GetEftComNumber", SetLastError = true)]
        public static extern int GetEftComNumber();
        // NepLib message create method
        [DllImport(NEPTING_DLL, EntryPoint = "CreateNepMessage", SetLastError = true)]
        public static extern IntPtr CreateNepMessage();
        // NepLib message fields set method
        [DllImport(NEPTING_DLL, EntryPoint = "SetNepField", SetLastError = true)]
        public static extern int SetNepField(IntPtr message, string fieldName, string fieldValue);
        // NepLib message fields get method
        [DllImport(NEPTING_DLL, EntryPoint = "GetNepField", SetLastError = true)]
        public static extern IntPtr GetNepField(IntPtr message, string fieldName);
        // NepLib message repeatable fields get method
        [DllImport(NEPTING_DLL, EntryPoint = "GetRepeatableNepField", SetLastError = true)]
        public static extern IntPtr GetRepeatableNepField(IntPtr message, string fieldName, int index);
        // NepLib message field names get method
        [DllImport(NEPTING_DLL, EntryPoint = "GetNepFieldNameAt", SetLastError = true)]
        public static extern IntPtr GetNepFieldNameAt(IntPtr message, int index);
        // NepLib message free method
        [DllImport(NEPTING_DLL, EntryPoint = "FreeNepMessage", SetLastError = true)]
        public static extern int FreeNepMessage(IntPtr message);
        // NepLib message send method
        [DllImport(NEPTING_DLL, EntryPoint = "SendNepMessage", SetLastError = true)]
        public static extern int SendNepMessage(IntPtr message);
        // NepLib message receieve method
        [DllImport(NEPTING_DLL, EntryPoint = "ReceiveNepMessage", SetLastError = true)]
        public static extern int ReceiveNepMessage(IntPtr message, uint timeoutMS);
        /// <summary>
        /// These exports use lower-case names, and EntryPoint must match the native export exactly.
        /// </summary>
        [DllImport(NEPTING_DLL, EntryPoint = "setLogPath", SetLastError = true)]
        public static extern int setLogPath(string logPath);
        [DllImport(NEPTING_DLL, EntryPoint = "setLogLevel", SetLastError = true)]
        public static extern int setLogLevel(int logLevel);
        [DllImport(NEPTING_DLL, EntryPoint = "setLogFileSize", SetLastError = true)]
        public static extern int setLogFileSize(uint fileSize);
        [DllImport(NEPTING_DLL, EntryPoint = "setLogFileCount", SetLastError = true)]
        public static extern int setLogFileCount(uint fileCount);
        #endregion
    }
}

/*
 * Wraps a native payment library around one interface handle. The constructor asks the library for
 * its interface handles, keeps the first one in CurrentInterface, then pushes connection settings
 * for that handle, serialized as JSON and converted to a zero-terminated byte buffer. The bank
 * list, transaction step and last-transaction lookup calls all pass that stored handle and return
 * the library's status code to the caller unchanged. The object therefore has to be fully
 * constructed before any of them is used.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    internal class DAL
    {
        private readonly ISettingsService settingsService;
        /// <summary>
        /// Handle of the library interface that every call targets; taken from the first entry of
        /// the handle list during construction.
        /// </summary>
        public uint CurrentInterface;
        public ulong TranHandle;
        private readonly PluginLogger _pluginLogger;

        public DAL(ISettingsService settings, string id, PluginLogger pluginLogger)
        {
            settingsService = settings;
            _pluginLogger = pluginLogger;
            // Room for five handles; only index 0 is read afterwards.
            uint[] arrayOfInterfaces = new uint[5];
            byte[] interfaceId = new byte[64];
            ST_INTERFACE_XML_DATA daf = new ST_INTERFACE_XML_DATA();
            ImpProDLL.Imp_GetInterfaceHandleList(arrayOfInterfaces, (uint)arrayOfInterfaces.Length);
            CurrentInterface = arrayOfInterfaces[0];
            ImpProDLL.Imp_GetInterfaceID(arrayOfInterfaces[0], interfaceId, (uint)interfaceId.Length);
            // Runs last because CreateInterface updates the interface identified by
            // CurrentInterface, which is assigned above.
            CreateInterface(settingsService.GetValueString(SettingType.IPAddress), id);
        }

        /// <summary>
        /// With ref on a class parameter, the callee can fill the caller's instance or replace the
        /// reference outright; the raw status code is returned unchecked.
        /// </summary>
        public uint GetBankList(ref ST_BANK_LIST banks)
        {
            uint ReturnCode = Json_ImpProDLL.Imp_GetBankList(CurrentInterface, ref banks, Defines.TIMEOUT_DEFAULT);
            return ReturnCode;
        }
        /// <summary>
        /// Unlike the other calls, the caller picks the timeout instead of Defines.TIMEOUT_DEFAULT.
        /// </summary>
        public uint ExecuteTransactionStep(ref ST_TRANS trans, uint timeout)
        {
            uint ReturnCode = Json_ImpProDLL.Imp_ExecuteTransactionStep(CurrentInterface, ref trans, timeout);
            return ReturnCode;
        }

        public uint LastTransactionLookup(ref ST_TRANS trans)
        {
            uint ReturnCode = Json_ImpProDLL.Imp_LastTransactionLookup(CurrentInterface, ref trans, Defines.TIMEOUT_DEFAULT);
            return ReturnCode;
        }

        /// <summary>
        /// Returns whatever string the library leaves in tuid, which starts out empty.
        /// </summary>
        public string GenerateTUID()
        {
            string tuid = "";
            ImpProDLL.Imp_GenerateUniqueID(ref tuid);
            return tuid;
        }

        private void CreateInterface(string ip, string id)
        {
            // IsTcpConnection becomes 0 when the Connection setting is true and 1 when it is
            // false. The configured MessagePort gets the Windows device prefix \\.\ in front of
            // it.
            ST_INTERFACE_XML_DATA interface_ = new ST_INTERFACE_XML_DATA
            {
                szPortName = "\\\\.\\" + settingsService.GetValueString(SettingType.MessagePort),
                szIP = ip,
                Port = settingsService.GetValueInt(SettingType.MainPort),
                RetryCounter = 3,
                IpRetryCount = 3,
                AckTimeOut = 3000,
                CommTimeOut = 90000,
                InterCharacterTimeOut = 100,
                BaudRate = 115200,
                ByteSize = 8,
                IsTcpConnection = (byte)(settingsService.GetValueBool(SettingType.Connection) ? 0 : 1),
            };
            // Despite the variable name, the payload is JSON; Json.NET writes every public field
            // of ST_INTERFACE_XML_DATA, including those left at their defaults.
            string XmlData = JsonConvert.SerializeObject(interface_);

            // The JSON is turned into a zero-terminated single-byte buffer with IMP_Tools, so any
            // character above 255 that is not in its table throws there.
            var returnCode = Json_ImpProDLL.Json_Imp_UpdateInterfaceXmlDataByHandle(CurrentInterface, IMP_Tools.GetBytesFromString(XmlData));
            ResponseHandler.CheckForError(returnCode, _pluginLogger);
        }
    }
}

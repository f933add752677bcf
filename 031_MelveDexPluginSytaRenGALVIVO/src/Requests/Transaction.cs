/*
 * Reads the terminal's IP address and main port from settings once, at construction, and builds
 * URLs from them. Client gives the base address, and Request appends a path to it.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Requests
{
    internal class Transaction
    {
        private readonly string _ip;
        private readonly string _tid;
        private readonly string _disablePrinting;
        private readonly int _port;

        internal Transaction(ISettingsService settingsService)
        {
            _ip = settingsService.GetValueString(SettingType.IPAddress);
            _tid = settingsService.GetValueString(SettingType.SerialNumber);
            _disablePrinting = settingsService.GetValueBool(SettingType.DisablePrinting).ToString();
            _port = settingsService.GetValueInt(SettingType.MainPort);
        }

        internal string Client => "http://" + _ip + ":" + _port;

        /// <summary>
        /// The url is appended unchanged, so it must bring its own leading slash.
        /// </summary>
        internal string Request(string url) => Client + url;
    }
}

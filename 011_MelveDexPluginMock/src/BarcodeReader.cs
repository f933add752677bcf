using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Mock
{
    /// <summary>
    /// Class <c>BarcodeReader</c> defines events and control barcode read scanners
    /// </summary>
    public class BarcodeReader : IBarcodeReaderService
    {
        /// <summary>
        /// Log calls for power changes, mode changes and scan events all go through this logger,
        /// which the owner passes in.
        /// </summary>
        private readonly PluginLogger pluginLogger;

        public event BarcodeEventHandler BarcodeRead;

        private ScanMode scanMode;

        /// <summary>
        /// BarcodeReader constructor <c>BarcodeReader</c>
        /// </summary>
        internal BarcodeReader(PluginLogger pluginLogger)
        {
            this.pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Method <c>OverrideScanEvent</c> returns whether the OnBarcodeScanned event is overridden.
        /// </summary> 
        public bool OverrideScanEvent()
        {
            // False leaves scan handling to the BarcodeRead event rather than to an override.
            return false;
        }

        /// <summary>
        /// Method <c>PowerOff</c> simulates turning off barcode reader power.
        /// </summary> 
        public void PowerOff()
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "Power off barcode reader");
        }

        /// <summary>
        /// Method <c>PowerOn</c> simulates turning on barcode reader power.
        /// </summary> 
        public void PowerOn()
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "Power on barcode reader");
        }

        /// <summary>
        /// Method <c>SetMode</c> sets the scan mode for barcode reader accesory.
        /// </summary> 
        public void SetMode(ScanMode mode)
        {
            pluginLogger.Log(LoggingLevel.DEBUG, "Set scan mode");
            // The mode is only stored here; this reader sends no command to any hardware.
            scanMode = mode;
        }

        /// <summary>
        /// Method <c>OnBarcodeScanned</c> triggers when barcode reader reads a barcode.
        /// </summary> 
        public void OnBarcodeScanned(string code, BarcodeType type)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "OnBarcodeScanned event fired");
            // With no subscribers, a scan is only logged and then dropped, without an error.
            BarcodeRead?.Invoke(code, type);
        }
    }
}

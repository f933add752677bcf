/*
 * Simulates a printer: each text, bitmap, receipt or line-feed call writes a trace message through
 * the wrapped logger, waits for the delay configured in settings, then reports success without
 * sending output anywhere. PluginLogger owns one Logger and forwards the log service and messages
 * to it. Printer gets the settings service and this logger through its constructor. The reprint
 * overloads complete at once on a pool task, and the printing event drops every subscriber.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.Mock
{
    internal class PluginLogger
    {
        /// <summary>
        /// Created once per PluginLogger; GetLogHandle hands out this same instance, so every
        /// holder logs through the same service.
        /// </summary>
        private readonly Logger logger;

        public PluginLogger()
        {
            logger = new Logger();
        }

        public void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        public Logger GetLogHandle()
        {
            return logger;
        }
    }

    public class Printer : IPrinterService, IBitmapPrinting, IReceiptPrinting, ITextPrinting, ILineFeedPrinting, IPrinterFontHandle, IReprint, IReprintLast, IReprintReceipt
    {
        private readonly SettingsService settingsService;
        private readonly PluginLogger pluginLogger;
        
        /// <summary>
        /// Read from settings on every access, so a changed DelayValue applies to the next call;
        /// Task.Delay takes it as milliseconds, where -1 waits forever and lower negatives throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int delayTime => settingsService.GetValueInt(SettingType.DelayValue);
        private bool finishOnLineFeed { get; set; }
        internal Printer(SettingsService settingsService, PluginLogger pluginLogger)
        {
            this.settingsService = settingsService;
            this.pluginLogger = pluginLogger;
            // On by default until a client calls FinishOnLineFeed.
            finishOnLineFeed = true;
        }
        #region "IPrinterService"

        public event PrintingStatus PrintingEvent
        {
            // Handlers are discarded on add and remove, so PrintingEvent never reaches a
            // subscriber.
            add { }
            remove { }
        }
        /// <summary>
        /// Client can activate or deactivate the mechanism which finishes read operations when a '\n' char is found. (All plugins should include this).
        /// </summary>
        public void FinishOnLineFeed(bool activate = true)
        {
            finishOnLineFeed = activate;
        }

        #endregion

        #region "ITextPrinting Implementation"

        public async Task<bool> PrintAsync(string text)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "Print text");
            // The text itself is not used; only the delay and the log entry show that the call
            // happened.
            await Task.Delay(delayTime);
            return true;
        }

        /// <summary>
        /// Printing of bitmap images.
        /// </summary>
        public async Task<bool> PrintAsync(object bitmap, BitmapType bitmapType)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "Print bitmap");
            await Task.Delay(delayTime);
            return true;
        }

        #endregion

        #region "IReceiptPrinting"

        public async Task<bool> PrintAsync(List<ReceiptLine> printBuffer)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "Print receipt");
            // The receipt lines are not read, so an empty or null buffer still returns true after
            // the delay.
            await Task.Delay(delayTime);
            return true;
        }

        public async Task<bool> LineFeed()
        {
            pluginLogger.Log(LoggingLevel.TRACE, "Line feed");
            await Task.Delay(delayTime);
            return true;
        }

        #endregion

        #region "IPrinterFontHandle"

        /// <summary>
        /// Gets the font used by the receipt printing service.
        /// </summary>
        public string GetFontFamily()
        {
            // The same constant is returned whatever path SetAbsolutePath received.
            return "FontFamily";
        }

        public void SetAbsolutePath(string absoluteFilePath)
        {
            // The path is only logged, not kept, so it has no effect on GetFontFamily.
            pluginLogger.Log(LoggingLevel.TRACE, "Set absolute path");
        }

        #endregion

        #region "IReprint"

        public Task PrintAsync(TransactionIdentification ids)
        {
            // The lambda yields a Task<bool>, but the signature exposes it as a plain Task, so
            // callers can await completion but cannot read the true value.
            return Task.Run(() =>
            {
                return true;
            });
        }

        #endregion

        #region "IReprintLast"

        public Task PrintAsync()
        {
            return Task.Run(() =>
            {
                return true;
            });
        }
        #endregion

    }
}

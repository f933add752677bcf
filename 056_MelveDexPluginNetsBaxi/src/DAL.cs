/*
 * Wraps one payment terminal control (BaxiCtrl): it builds the control from settings values, opens
 * it, routes its events to the plugin's event handler, forwards administration, transfer-amount,
 * JSON and TLD requests, and reports device properties. LoadBaxi must succeed before the Send
 * methods, GetProperties, BaxiReloadRequired or HandleMethodRejected are called, because they use
 * baxi without a null check. Settings are read again each time a control is built, so a freshly
 * built control can be compared with the live one to detect changed connection settings.
 * UnloadBaxi ends pending tasks, detaches events and disposes the control.
 */
using BBS.BAXI;
using System;
using System.Collections.Generic;
using System.Text;
using MelveDex.Domain;
using MelveDex.Core;
using static MelveDex.Domain.ExternalAccessoryManagement.EAException;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nets.Baxi
{
    class DAL
    {
        /// <summary>
        /// Set with an "as" cast, so an ISettingsService that is not a SettingsService leaves this
        /// null, and building a control would then throw NullReferenceException.
        /// </summary>
        internal SettingsService settingsService;
        BaxiCtrl baxi;
        /// <summary>
        /// Must be non-null before events are subscribed or unsubscribed, since its handler methods
        /// are read directly there; UnloadBaxi only reaches it through null-conditional access.
        /// </summary>
        internal EventHandler eventHandler;
        readonly PluginLogger _pluginLogger;

        internal DAL(ISettingsService settingsService, EventHandler eventHandler, PluginLogger pluginLogger)
        {
            this.settingsService = settingsService as SettingsService;
            this.eventHandler = eventHandler;
            _pluginLogger = pluginLogger;
        }

        internal ConnectionStatus LoadBaxi()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "LoadBaxi()");
            // An old control that is still open is closed and disposed; one that is not open is
            // detached from events and then simply replaced by the new instance.
            if (baxi != null)
            {
                UnsubscribeFromAllBaxiEvents();
                if (baxi.IsOpen())
                {
                    baxi.Close();
                    baxi.Dispose();
                    baxi = null;
                }
            }

            // Events are attached before Open is called, and only on a freshly built control, so
            // handlers are never added twice to the same instance.
            baxi = GetNewBaxiCtrl();
            SubscribeToAllBaxiEvents();
            int openCode = baxi.Open();
            _pluginLogger.Log(LoggingLevel.INFO, "BaxiCtrl.Open() result: " + openCode);
            // Open signals failure with 0, not with a nonzero code, so 0 maps to
            // ConnectionStatus.Undefined. Events are unsubscribed first so a control that failed to
            // open does not push callbacks into eventHandler.
            if (openCode == 0)
            {
                UnsubscribeFromAllBaxiEvents();
                // Reject codes 7401 to 7431 are logged as a bad property: for example 7415 gets
                // the "Bad BAXI Property" text, while 7400 or 7432 gets the generic reason.
                if (baxi.MethodRejectCode >= 7401 && baxi.MethodRejectCode <= 7431)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Failed to connect. Reason: Bad BAXI Property: " + baxi.MethodRejectInfo);
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Failed to connect. Reason: " + baxi.MethodRejectInfo);
                }
                return ConnectionStatus.Undefined;
            }
            else
            {
                return ConnectionStatus.Active;
            }
        }

        internal void UnloadBaxi()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "UnloadBaxi()");
            // Pending tasks are terminated before events are detached and the control is closed.
            eventHandler?.taskHandler?.TerminateAllTasks();
            UnsubscribeFromAllBaxiEvents();
            baxi?.Close();
            baxi?.Dispose();
            baxi = null;
        }

        internal int SendAdministrationRequest(AdministrationArgs administrationArgs)
        {
            // The raw return code is passed back unchanged; 0 means rejected, and the reject
            // details stay readable on baxi for HandleMethodRejected.
            int returnCode = baxi.Administration(administrationArgs);
            if (returnCode == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"BaxiCtrl.Administration() rejected. Reject Reason: {baxi.MethodRejectInfo}. Reject Code: {baxi.MethodRejectCode}");
            }
            return returnCode;
        }

        internal int SendTransferAmountRequest(TransferAmountArgs transferAmountArgs)
        {
            int returnCode = baxi.TransferAmount(transferAmountArgs);
            if (returnCode == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"BaxiCtrl.TransferAmount() rejected. Reject Reason: {baxi.MethodRejectInfo}. Reject Code: {baxi.MethodRejectCode}");
            }
            return returnCode;
        }

        internal int SendJson(SendJsonArgs sendJsonArgs)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "SendJson: " + sendJsonArgs.JsonData);
            int returnCode = baxi.SendJson(sendJsonArgs);
            if (returnCode == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,
                    $"BaxiCtrl.SendJson() rejected. Reject Reason: {baxi.MethodRejectInfo}. Reject Code: {baxi.MethodRejectCode}");
            }
            return returnCode;
        }

        internal int SendTld(SendTldArgs sendTldArgs)
        {
            // TldField is decoded as ASCII only for the trace log; bytes above 127 show as '?' and
            // a null array throws before anything is sent.
            string tldData = System.Text.Encoding.ASCII.GetString(sendTldArgs.TldField);
            _pluginLogger.Log(LoggingLevel.TRACE, $"SendTld - TLD type={sendTldArgs.TldType}, TLD data={tldData}");
            int returnCode = baxi.SendTLD(sendTldArgs);
            if (returnCode == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,
                    $"BaxiCtrl.SendTld() rejected. Reject Reason: {baxi.MethodRejectInfo}. Reject Code: {baxi.MethodRejectCode}");
            }
            return returnCode;
        }

        internal bool BaxiReloadRequired()
        {
            // Builds a second control from current settings without opening it, and compares only
            // the eight settings-derived properties; the fixed values set in GetNewBaxiCtrl are
            // not compared because they never differ.
            BaxiCtrl possibleNewBaxiCtrl = GetNewBaxiCtrl();
            return
                (baxi.LogFilePath != possibleNewBaxiCtrl.LogFilePath) ||
                (baxi.ComPort != possibleNewBaxiCtrl.ComPort) ||
                (baxi.HostIpAddress != possibleNewBaxiCtrl.HostIpAddress) ||
                (baxi.HostPort != possibleNewBaxiCtrl.HostPort) ||
                (baxi.SocketListenerPort != possibleNewBaxiCtrl.SocketListenerPort) ||
                (baxi.BaudRate != possibleNewBaxiCtrl.BaudRate) ||
                (baxi.VendorInfoExtended != possibleNewBaxiCtrl.VendorInfoExtended) ||
                (baxi.SocketListener != possibleNewBaxiCtrl.SocketListener);
        }

        internal Dictionary<EAMProperties, string> GetProperties()
        {
            // Produces text such as "BAXI = [x]; ITU SW = [y]" from the version properties of the
            // open control.
            string baxiVersion = $"BAXI = [{baxi.Version}]; ITU SW = [{baxi.TerminalSwVersion}]";
            // BitConverter.ToString renders bytes as hyphen-separated hex, so {0x01, 0xAB} becomes
            // "01-AB"; a null array throws ArgumentNullException.
            string terminalDeviceData = $"TerminalDeviceData_TLD = [{BitConverter.ToString(baxi.TerminalDeviceData_TLD)}]";
            return new Dictionary<EAMProperties, string>
            {
                { EAMProperties.Version, baxiVersion },
                { EAMProperties.Type, baxi.TermType },
                { EAMProperties.SerialNumber, baxi.TerminalID },
                { EAMProperties.DeviceModel, terminalDeviceData }
            };
        }

        BaxiCtrl GetNewBaxiCtrl()
        {
            // Settings map onto control properties as follows: MessagePort goes to ComPort,
            // MainPort to HostPort and SecondaryPort to SocketListenerPort.
            return new BaxiCtrl()
            {
                DeviceString = "Sybeno Telium",
                SerialDriver = "Nets",
                LogFilePrefix = "lspaylog",
                AlwaysUseTotalAmountInExtendedLM = 1,
                SocketListener = GetSocketListenerValue(),
                LogFilePath = settingsService.GetValueString(SettingType.FilePath),
                ComPort = settingsService.GetValueInt(SettingType.MessagePort),
                HostIpAddress = settingsService.GetValueString(SettingType.IPAddress),
                HostPort = settingsService.GetValueInt(SettingType.MainPort),
                SocketListenerPort = settingsService.GetValueInt(SettingType.SecondaryPort),
                BaudRate = settingsService.GetValueInt(SettingType.BaudRate),
                VendorInfoExtended = GetVendorInfoString()
            };
        }

        void SubscribeToAllBaxiEvents()
        {
            if (baxi == null) return;
            _pluginLogger.Log(LoggingLevel.TRACE, "SubscribeToAllBaxiEvents()");

            // Each handler is wrapped in a new delegate; removal in UnsubscribeFromAllBaxiEvents
            // still works because delegates with the same target and method compare equal.
            baxi.OnDisplayText += new DisplayTextEventHandler(eventHandler.HandleDisplayTextEvent);
            baxi.OnPrintText += new PrintTextEventHandler(eventHandler.HandlePrinterTextEvent);
            baxi.OnLocalMode += new LocalModeEventHandler(eventHandler.HandleLocalModeEvent);
            baxi.OnError += new BaxiErrorEventHandler(eventHandler.HandleErrorEvent);
            baxi.OnJsonReceived += new JsonReceivedHandler(eventHandler.HandleJsonReceivedEvent);
            baxi.OnStdRsp += new StdRspReceivedHandler(eventHandler.HandleStdRspEvent);
            baxi.OnTerminalReady += new TerminalReadyEventHandler(eventHandler.HandleTerminalReadyEvent);
            baxi.OnLastFinancialResult += new LastFinancialResultEventHandler(eventHandler.HandleLastFinancialResultEvent);
            baxi.OnTLDReceived += new TLDReceivedHandler(eventHandler.HandleTLDReceivedEvent);
        }

        void UnsubscribeFromAllBaxiEvents()
        {
            // Also guards the case where no control was ever loaded, so UnloadBaxi and LoadBaxi
            // can call this safely on null.
            if (baxi == null) return;
            _pluginLogger.Log(LoggingLevel.TRACE, "UnsubscribeFromAllBaxiEvents()");

            baxi.OnDisplayText -= new DisplayTextEventHandler(eventHandler.HandleDisplayTextEvent);
            baxi.OnPrintText -= new PrintTextEventHandler(eventHandler.HandlePrinterTextEvent);
            baxi.OnLocalMode -= new LocalModeEventHandler(eventHandler.HandleLocalModeEvent);
            baxi.OnError -= new BaxiErrorEventHandler(eventHandler.HandleErrorEvent);
            baxi.OnJsonReceived -= new JsonReceivedHandler(eventHandler.HandleJsonReceivedEvent);
            baxi.OnStdRsp -= new StdRspReceivedHandler(eventHandler.HandleStdRspEvent);
            baxi.OnTerminalReady -= new TerminalReadyEventHandler(eventHandler.HandleTerminalReadyEvent);
            baxi.OnLastFinancialResult -= new LastFinancialResultEventHandler(eventHandler.HandleLastFinancialResultEvent);
            baxi.OnTLDReceived -= new TLDReceivedHandler(eventHandler.HandleTLDReceivedEvent);
        }

        private string GetVendorInfoString()
        {
            string applicationName = "LSR";
            string merchant = settingsService.GetValueString(SettingType.ApplicationManufacturer);
            string vendorSoftware = settingsService.GetValueString(SettingType.SoftwareName);
            string vendorSoftwareVersion = settingsService.GetValueString(SettingType.Version);

            // Fields are joined with semicolons, including a trailing one: merchant "M", software
            // "S" and version "1.0" give "LSR;M;S;1.0;", and empty settings give "LSR;;;;".
            string vendorInfoExtended = $"{applicationName};{merchant};{vendorSoftware};{vendorSoftwareVersion};";
            return vendorInfoExtended;
        }

        internal void HandleMethodRejected()
        {
            // Intended to run after a request returned 0; mapped codes are turned into EAException
            // so the caller sees busy or communication failures as exceptions.
            int rejectCode = baxi.MethodRejectCode;
            // Codes outside 7100 to 7106 return without logging or throwing.
            if (rejectCode >= 7100 && rejectCode <= 7106)
            {
                switch (rejectCode)
                {
                    case 7100:
                        _pluginLogger.Log(LoggingLevel.ERROR, $"MethodRejectCode {rejectCode} - Processing previous command");
                        throw new EAException(EAErrorCode.DeviceIsBusy, "Processing previous command");
                    case 7101:
                        _pluginLogger.Log(LoggingLevel.ERROR, $"MethodRejectCode {rejectCode} - Unable to process command");
                        throw new EAException(EAErrorCode.DeviceIsBusy, "Unable to process command");
                    // Both 7102 and 7103 are treated as a communication failure rather than a busy
                    // device.
                    case 7102:
                    case 7103:
                        _pluginLogger.Log(LoggingLevel.ERROR, $"MethodRejectCode {rejectCode} - Could not communicate with the terminal");
                        throw new EAException(EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                    case 7104:
                        _pluginLogger.Log(LoggingLevel.ERROR, $"MethodRejectCode {rejectCode} - Terminal busy");
                        throw new EAException(EAErrorCode.DeviceIsBusy, "Terminal busy");
                    case 7106:
                        _pluginLogger.Log(LoggingLevel.ERROR, $"MethodRejectCode {rejectCode} - Terminal has rebooted");
                        throw new EAException(EAErrorCode.DeviceIsBusy, "Terminal has rebooted");
                    // Only 7105 can reach here, since the range check admits 7100 to 7106 and
                    // every other value in it has a case; it is logged as a warning and no
                    // exception is thrown.
                    default:
                        _pluginLogger.Log(LoggingLevel.WARNING, $"MethodRejectCode {rejectCode} - Unknown reject code");
                        break;
                }
            }
        }

        private int GetSocketListenerValue()
        {
            string connectionType = settingsService.GetValueString(SettingType.Connection);
            // The comparison ignores case, so "eth" or "Eth" select socket listener mode 1; any
            // other value gives 0, and a null setting throws on ToUpper.
            return connectionType.ToUpper() == "ETH" ? 1 : 0;
        }
    }
}

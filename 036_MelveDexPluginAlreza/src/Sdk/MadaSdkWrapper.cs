using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Alreza.Contracts;
// ReSharper disable InconsistentNaming

namespace MelveDex.Plugin.Alreza.Sdk
{
    /// <summary>
    /// Wraps the native Mada library. Connection settings are read once in the constructor, so a
    /// changed setting takes effect only in a new instance.
    /// </summary>
    internal class MadaSdkWrapper : IMadaSdk, IDisposable
    {

        /// <summary>
        /// The numbers are the transaction-type codes passed straight to the library, so they must
        /// not be renumbered.
        /// </summary>
        private enum TransactionType
        {
            Purchase = 0,
            PurchaseWithCashback = 1,
            Refund = 2,
            Reversal = 3,
            Authorization = 12,
            Advice = 13,
            CashAdvance = 14
        }

        public const string DesktopDllDirectory = @"C:\MelveDex\alreza";
        private const string DesktopDllFileName = @"madaapi_v1_9.dll";
        /// <summary>
        /// DllImport needs a constant path, so the library is loaded only from this fixed location.
        /// CheckSetup checks that the file is there.
        /// </summary>
        private const string DesktopDllFilePath = DesktopDllDirectory + @"\" + DesktopDllFileName;

        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _logger;

        // These will be loaded on start
        private ConnectionType _connectionType;
        private string _ipAddress;
        private int _port;
        private int _disablePrinting;
        private int _baudRate;
        private byte[] _ipAddressBytes;
        private byte[] _portBytes;


        // Function definitions for Mada API (madaapi_v1_9.dll)
        [DllImport(DesktopDllFilePath, CallingConvention = CallingConvention.StdCall)]
        public static extern int api_RequestTCPIPTrxn(
            byte[] ip,                                          // Input: Acquirer IP Address in string format (NULL terminated string).
            byte[] port,                                        // Input: Acquirer Port in string format (NULL terminated string).
            byte[] inOutBuff,                                   // [In]:  MADA Input String Buffer.
            ref int intVal,                                     // [In]:  Input buffer Length.
            int transactionType,                                // [In]:  Transaction Type.
            byte[] panNo,                                       // [Out]: Primary Account Number [23-36 chars] or [The data will be masked]
            byte[] purAmount,		                            // [Out]: Transaction Amount [12 digits]
            byte[] stanNo,                                      // [Out]: STAN [6 digits]
            byte[] dataTime,                                    // [Out]: Transaction Local Time [12 digits].
            byte[] expDate,                                     // [Out]: Card Expiration Date (YYMM) [4 digits].
            byte[] trxRrn,			                            // [Out]: Transaction Retrieval Reference number [12 digits].
            byte[] authCode,		                            // [Out]: Authorization identification response [6 char].
            byte[] rspCode,                                     // [Out]: Result of the approval process [2 char].
            byte[] terminalId,		                            // [Out]: Assigned Terminal ID to the Merchant [16 char].
            byte[] schemeId,                                    // [Out]: Card Scheme ID [2 digits].
            byte[] merchantId,                                  // [Out]: Assigned Merchant ID for the specific terminal.
            byte[] additionalAmount,                            // Generally n/A. [Out]: Additional amount in some specific transaction result.
            byte[] ecrRefNo,                                    // [Out]: ECR Reference Number sent in the transaction request.
            byte[] version,                                     // [Out]: MADA API version.
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outResp,       // Full html formatted response for EACH receipt
            ref int outRespLen                                  // Length of the HTML response string
        );

        /// <summary>
        /// Here the input and output lengths are passed as one-byte arrays instead of by ref. A
        /// length above 255 does not fit in one byte.
        /// </summary>
        [DllImport(DesktopDllFilePath, CallingConvention = CallingConvention.StdCall)]
        public static extern int api_RequestCOMTrxn(
            int port,                                           // [In]:  Integer value for Serial Port in Use (Ex. 1 for COM1)
            int baudRate,                                       // [In]:  Int value for Baud rate setting [9600]
            int x,
            int y,
            int z,
            byte[] inOutBuff,                                   // [In]:  MADA Input String Buffer.
            byte[] intVal,                                      // [In]:  Input Buffer String Length.
            int transactionType,                                // [In]:  Transaction Type.
            byte[] panNo,                                       // [Out]: Primary Account Number[23-36 chars] or [The data will be masked]
            byte[] purAmount,                                   // [Out]: Transaction Amount [12 digits]
            byte[] stanNo,                                      // [Out]: STAN [6 digits]
            byte[] dataTime,                                    // [Out]: Transaction Local Time [12 digits].
            byte[] expDate,                                     // [Out]: Card Expiration Date (YYMM) [4 digits].
            byte[] trxRrn,                                      // [Out]: Transaction Retrieval Reference number [12 digits].
            byte[] authCode,                                    // [Out]: Authorization identification response [6 char].
            byte[] rspCode,                                     // [Out]: Result of the approval process [2 char].
            byte[] terminalId,                                  // [Out]: Assigned Terminal ID to the Merchant [16 char].
            byte[] schemeId,                                    // [Out]: Card Scheme ID [2 digits].
            byte[] merchantId,                                  // [Out]: Assigned Merchant ID for the specific terminal.
            byte[] additionalAmount,                            // Generally n/A. [Out]: Additional amount in some specific transaction result.
            byte[] ecrRefNo,                                    // [Out]: ECR Reference Number sent in the transaction request.
            byte[] version,                                     // [Out]: MADA API version.
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outResp,  // Full html formatted response for EACH receipt
            byte[] outRespLen                                   // Length of the HTML response string
        );

        /// <summary>
        /// Unlike the other calls, this one takes an extra card-scheme output buffer before
        /// outResp.
        /// </summary>
        [DllImport(DesktopDllFilePath, CallingConvention = CallingConvention.StdCall)]
        public static extern int api_RequestTCPIPRepeat(
            byte[] ip,                                          // Input: Acquirer IP Address in string format (NULL terminated string).
            byte[] port,                                        // Input: Acquirer Port in string format (NULL terminated string).
            byte[] inOutBuff,                                   // [In]:  MADA Input String Buffer.
            byte[] intVal,                                      // [In]:  Input buffer Length.
            byte[] panNo,                                       // [Out]: Primary Account Number [23-36 chars] or [The data will be masked]
            byte[] purAmount,		                            // [Out]: Transaction Amount [12 digits]
            byte[] stanNo,                                      // [Out]: STAN [6 digits]
            byte[] dataTime,                                    // [Out]: Transaction Local Time [12 digits].
            byte[] expDate,                                     // [Out]: Card Expiration Date (YYMM) [4 digits].
            byte[] trxRrn,			                            // [Out]: Transaction Retrieval Reference number [12 digits].
            byte[] authCode,		                            // [Out]: Authorization identification response [6 char].
            byte[] rspCode,                                     // [Out]: Result of the approval process [2 char].
            byte[] terminalId,		                            // [Out]: Assigned Terminal ID to the Merchant [16 char].
            byte[] schemeId,                                    // [Out]: Card Scheme ID [2 digits].
            byte[] merchantId,                                  // [Out]: Assigned Merchant ID for the specific terminal.
            byte[] additionalAmount,                            // Generally n/A. [Out]: Additional amount in some specific transaction result.
            byte[] ecrRefNo,                                    // [Out]: ECR Reference Number sent in the transaction request.
            byte[] version,                                     // [Out]: MADA API version.
            byte[] cardScheme,                                  // Card Scheme name
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outResp,       // Full html formatted response for EACH receipt
            byte[] outRespLen                                   // Length of the HTML response string
        );

        [DllImport(DesktopDllFilePath, CallingConvention = CallingConvention.StdCall)]
        public static extern int api_RequestCOMRepeat(
            int bPort,                                          // [In]:  Integer value for Serial Port in Use (Ex. 1 for COM1)
            int baudRate,                                       // [In]:  Int value for Baud rate setting [9600]
            int bParity,
            int bDataBits,
            int bStopBits,
            byte[] inOutBuff,                                   // [In]:  MADA Input String Buffer.
            byte[] intVal,                                      // [In]:  Input Buffer String Length.
            byte[] panNo,                                       // [Out]: Primary Account Number[23-36 chars] or [The data will be masked]
            byte[] purAmount,                                   // [Out]: Transaction Amount [12 digits]
            byte[] stanNo,                                      // [Out]: STAN [6 digits]
            byte[] dataTime,                                    // [Out]: Transaction Local Time [12 digits].
            byte[] expDate,                                     // [Out]: Card Expiration Date (YYMM) [4 digits].
            byte[] trxRrn,                                      // [Out]: Transaction Retrieval Reference number [12 digits].
            byte[] authCode,                                    // [Out]: Authorization identification response [6 char].
            byte[] rspCode,                                     // [Out]: Result of the approval process [2 char].
            byte[] terminalId,                                  // [Out]: Assigned Terminal ID to the Merchant [16 char].
            byte[] schemeId,                                    // [Out]: Card Scheme ID [2 digits].
            byte[] merchantId,                                  // [Out]: Assigned Merchant ID for the specific terminal.
            byte[] additionalAmount,                            // Generally n/A. [Out]: Additional amount in some specific transaction result.
            byte[] ecrRefNo,                                    // [Out]: ECR Reference Number sent in the transaction request.
            byte[] version,                                     // [Out]: MADA API version.
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outResp,  // Full html formatted response for EACH receipt
            byte[] outRespLen                                   // Length of the HTML response string
        );

        [DllImport(DesktopDllFilePath, CallingConvention = CallingConvention.StdCall)]
        public static extern int api_RequestTCPIPReconTrxn(
            byte[] bIPAddress,                          // Input: Acquirer IP Address in string format (NULL terminated string).
            byte[] bPort,                               // Input: Acquirer Port in string format (NULL terminated string).
            byte[] inReqBuff,                           // Request REconciliation Transaction
            ref int inReqLen,                           // Length of the Request Recon Buffer [08]
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outresp,        // Full html formatted response for EACH receipt
            ref int outRspLen,                          // Length of the HTML response string
            byte[] rspCode,                             // [Out]: Result of the approval process [2 char].
            byte[] terminalTotal,                       // [Out]: Total Transaction which happens on Terminal.
            byte[] hostTotal,                           // [Out]: Total Transactions which populated on the Host.
            byte[] stanNo,                              // [Out]: STAN [6 digits]
            byte[] dataTime,                            // [Out]: Transaction Local Time [12 digits].
            byte[] terminalId,                          // [Out]: Assigned Terminal ID to the Merchant [16 char].
            byte[] merchantId                           // [Out]: Assigned Merchant ID for the specific terminal.
        );

        [DllImport(DesktopDllFilePath, CallingConvention = CallingConvention.StdCall)]
        public static extern int api_RequestReconTCPIPWORcpt(
            byte[] ip,                                  // Input: Acquirer IP Address in string format (NULL terminated string).
            byte[] port,                                // Input: Acquirer Port in string format (NULL terminated string).
            byte[] inOutBuff,                           // Request REconciliation Transaction
            ref int inReqLen,                           // Length of the Request Recon Buffer [08]
            byte[] rspCode,                             // [Out]: Result of the approval process [2 char].
            byte[] terminalTotal,                       // [Out]: Total Transaction which happens on Terminal.
            byte[] hostTotal,                           // [Out]: Total Transactions which populated on the Host.
            byte[] stanNo,                              // [Out]: STAN [6 digits]
            byte[] dataTime,                            // [Out]: Transaction Local Time [12 digits].
            byte[] terminalId,                          // [Out]: Assigned Terminal ID to the Merchant [16 char].
            byte[] merchantId                           // [Out]: Assigned Merchant ID for the specific terminal.
        );

        [DllImport(DesktopDllFilePath, CallingConvention = CallingConvention.StdCall)]
        public static extern int api_RequestReconCOMWORcpt(
            int port,                                   // [In]:  Integer value for Serial Port in Use (Ex. 1 for COM1)
            int rate,                                   // [In]:  Int value for Baud rate setting [9600]
            int x, int y, int z,
            byte[] inOutBuff,                           // Request REconciliation Transaction
            ref int intVal,                             // Length of the Request Recon Buffer [08]
            byte[] rspCode,                             // [Out]: Result of the approval process [2 char].
            byte[] terminalTotal,                       // [Out]: Total Transaction which happens on Terminal.
            byte[] hostTotal,                           // [Out]: Total Transactions which populated on the Host.
            byte[] stanNo,                              // [Out]: STAN [6 digits]
            byte[] dataTime,                            // [Out]: Transaction Local Time [12 digits].
            byte[] terminalId,                          // [Out]: Assigned Terminal ID to the Merchant [16 char].
            byte[] merchantId                           // [Out]: Assigned Merchant ID for the specific terminal.
        );

        [DllImport(DesktopDllFilePath, CallingConvention = CallingConvention.StdCall)]
        public static extern int api_SetLogFilePath(
            byte[] filePath                             // Input: Log directory path in string format.
        );


        public MadaSdkWrapper(ISettingsService settingsService, IPluginLogger logger)
        {
            _settingsService = settingsService;
            _logger = logger;
            // The settings must be loaded before the address and port are turned into bytes below.
            // Otherwise those byte arrays would be built from null and 0.
            SetupConnectionSettings();
            SetLogFilePath();

            // The TCP calls expect strings that end in a null byte, so "\0" is added here. For USB
            // the IP address is empty, so this array holds only the terminator.
            _ipAddressBytes = Encoding.ASCII.GetBytes(_ipAddress + "\0");
            _portBytes = Encoding.ASCII.GetBytes(_port + "\0");
        }


        /// <summary>
        /// Only checks that the library file exists. It does not load the library or test the
        /// connection.
        /// </summary>
        public static bool CheckSetup(IPluginLogger logger)
        {
            if (!File.Exists(DesktopDllFilePath))
            {
                logger.Log(LoggingLevel.FATAL,
                    $"The assembly required to communicate with the terminal is missing. Please install the Mada API assembly under {DesktopDllDirectory}");
                return false;
            }

            return true;
        }

        public (int response, TransactionResult transactionResult) Purchase(string amount, string ecrNumber)
        {
            string fixedAmount = FixAmount(amount);
            // The request is amount;print flag;ECR number, ending with "!". For example, "12.5"
            // becomes "1250;0;ECR1!".
            string requestString = $"{fixedAmount};{_disablePrinting};{ecrNumber}!";

            return RunTransaction(requestString, (int)TransactionType.Purchase);
        }

        public (int response, TransactionResult transactionResult) Refund(string amount, string rrnNumber, string ecrNumber,
            string transactionDate)
        {
            string fixedAmount = FixAmount(amount);
            // The refund identifies the original sale by its RRN and date. The fields go in the
            // order amount;RRN;date;print flag;ECR, ending with "!".
            string requestString = $"{fixedAmount};{rrnNumber};{transactionDate};{_disablePrinting};{ecrNumber}!";

            return RunTransaction(requestString, (int)TransactionType.Refund);
        }

        public (int response, TransactionResult transactionResult) Reversal(string ecrNumber)
        {
            // A reversal carries no amount, only "0;" and the ECR number.
            string requestString = "0;" + ecrNumber + "!";

            return RunTransaction(requestString, (int)TransactionType.Reversal);
        }

        public (int response, TransactionResult transactionResult) Reconciliation()
        {
            // Reconciliation uses the request code 09 and the printing flag. The request is copied
            // into a zeroed 500-byte buffer, so the library finds null bytes after it.
            string requestString = $"09;{_disablePrinting}!";

            var byteArray = new byte[500];
            var inReqRcnBuff = Encoding.ASCII.GetBytes(requestString);

            Buffer.BlockCopy(inReqRcnBuff, 0, byteArray, 0, inReqRcnBuff.Length);
            int intVal = inReqRcnBuff.Length;

            var bOutRespBuffRcn = new byte[30];
            var bRespTerTot = new byte[500];
            var bRespHostTot = new byte[500];
            var bRespStan = new byte[30];
            var bRespTrnDateTime = new byte[30];
            var bRespTeriD = new byte[30];
            var bRespMerchId = new byte[30];

            // The capacity of 15000 is passed as the maximum length of the HTML receipt. The
            // library writes the receipt into this builder.
            var strBuilder = new StringBuilder(15000);
            var nRspLen = strBuilder.Capacity;

            Array.Clear(bOutRespBuffRcn, 0, bOutRespBuffRcn.Length);
            Array.Clear(bRespTerTot, 0, bRespTerTot.Length);
            Array.Clear(bRespHostTot, 0, bRespHostTot.Length);

            int response;

            if (IsTcpConnection())
            {
                response = api_RequestTCPIPReconTrxn(_ipAddressBytes, _portBytes, byteArray, ref intVal,
                    strBuilder, ref nRspLen,
                    bOutRespBuffRcn, bRespTerTot, bRespHostTot, bRespStan, bRespTrnDateTime, bRespTeriD, bRespMerchId);
            }
            else
            {
                // The serial calls use 0, 8, 0 for the three line settings. The serial variant
                // used here takes no receipt buffer, so the returned HtmlReceipt stays empty on
                // USB.
                response =
                    api_RequestReconCOMWORcpt(_port, _baudRate, 0, 8, 0, byteArray, ref intVal,
                        bOutRespBuffRcn, bRespTerTot, bRespHostTot, bRespStan, bRespTrnDateTime, bRespTeriD, bRespMerchId);
            }

            _logger.Log(LoggingLevel.TRACE, $@"Received response from reconciliation API. See below for details.
                                                        [Response Code = {Encoding.UTF8.GetString(bOutRespBuffRcn).TrimEnd('\0')},
                                                        Host totals = {Encoding.UTF8.GetString(bRespHostTot).TrimEnd('\0')},
                                                        Terminal Totals = {Encoding.UTF8.GetString(bRespTerTot).TrimEnd('\0')},
                                                        STAN NO = {Encoding.UTF8.GetString(bRespStan).TrimEnd('\0')},
                                                        Transaction Date/Time = {Encoding.UTF8.GetString(bRespTrnDateTime).TrimEnd('\0')},
                                                        Terminal ID = {Encoding.UTF8.GetString(bRespTeriD).TrimEnd('\0')},
                                                        Merchant ID = {Encoding.UTF8.GetString(bRespMerchId).TrimEnd('\0')}]");

            // Memory cleanup
            bOutRespBuffRcn = null;
            bRespTerTot = null;
            bRespHostTot = null;
            bRespStan = null;
            bRespTrnDateTime = null;
            bRespTeriD = null;
            bRespMerchId = null;
            nRspLen = 0;

            // Only the HTML receipt is returned. The totals and the response code are only logged,
            // and the caller must judge success from the returned integer.
            var recoReceipt = new TransactionResult
            {
                HtmlReceipt = strBuilder.ToString()
            };

            return (response, recoReceipt);
        }

        public (int response, TransactionResult transactionResult) ReSendLastCommand()
        {
            // "0B!" asks the terminal to repeat the last transaction result. The library's output
            // goes into the same MadaApiRequest buffers as a normal transaction.
            var inReqRptBuff = Encoding.ASCII.GetBytes("0B!");
            var rsp = new MadaApiRequest("0B!");

            var outRespRptLenBuff = new byte[1];
            // The builder is still empty at this point, so the length byte sent is 0, not its
            // capacity.
            outRespRptLenBuff[0] = (byte)rsp.OutputResponse.Length;
            int response;

            if (IsTcpConnection())
            {
                response = api_RequestTCPIPRepeat(_ipAddressBytes, _portBytes, inReqRptBuff, rsp.InputBufferStringLength,
                    rsp.PanNumber, rsp.TransactionAmount, rsp.StanNumber, rsp.TransactionDateTime, rsp.ExpirationDate, rsp.TransactionRrn, rsp.AuthCode,
                    rsp.ResponseCode, rsp.TerminalId, rsp.SchemeId, rsp.MerchantId, rsp.AdditionalAmount,
                    rsp.EcrReferenceNumber, rsp.Version, new byte[21], rsp.OutputResponse,
                    outRespRptLenBuff);
            }
            else
            {
                response = api_RequestCOMRepeat(_port, _baudRate, 0, 8, 0,
                    inReqRptBuff, rsp.InputBufferStringLength, rsp.PanNumber, rsp.TransactionAmount,
                    rsp.StanNumber, rsp.TransactionDateTime, rsp.ExpirationDate, rsp.TransactionRrn, rsp.AuthCode, rsp.ResponseCode, rsp.TerminalId,
                    rsp.SchemeId, rsp.MerchantId, rsp.AdditionalAmount, rsp.EcrReferenceNumber, rsp.Version,
                    rsp.OutputResponse, outRespRptLenBuff);
            }

            _logger.Log(LoggingLevel.TRACE, $"Received response from repeat API. See below for details.\r\n{rsp}");

            var result = rsp.ConvertToTransactionResult();

            // Memory cleanup
            rsp = null;
            inReqRptBuff = null;
            outRespRptLenBuff = null;

            return (response, result);
        }

        /// <summary>
        /// Turns a decimal string into minor units with no separator. For example, "10.5" becomes
        /// "1050", "10.05" becomes "1005" and "10" becomes "1000". Three or more decimals are kept
        /// as they are, and the input must not be null.
        /// </summary>
        private static string FixAmount(string originalAmount)
        {
            string fixedAmount;

            if (originalAmount.Contains("."))
            {
                var amountParts = originalAmount.Split('.');

                if (amountParts[1].Length == 1)
                {
                    amountParts[1] += "0";
                }

                fixedAmount = amountParts[0] + amountParts[1];
            }
            else
            {
                fixedAmount = originalAmount + "00";
            }

            return fixedAmount;
        }

        /// <summary>
        /// Any connection type other than TCP or USB, including NoConnection after Dispose, throws
        /// a connection error.
        /// </summary>
        private bool IsTcpConnection()
        {
            switch (_connectionType)
            {
                case ConnectionType.TCP:
                    return true;
                case ConnectionType.USB:
                    return false;
                default:
                    var error = $"Connection type {_connectionType} is not supported";

                    _logger.Log(LoggingLevel.FATAL, error);

                    throw new EFTException(EFTException.EFTErrorCode.HostConnection, error);
            }
        }

        private (int response, TransactionResult transactionResult) RunTransaction(string inputStringBuffer, int transactionType)
        {
            var inReqBuff = Encoding.ASCII.GetBytes(inputStringBuffer);
            var rsp = new MadaApiRequest(inputStringBuffer);

            // This counts characters, which matches the byte count only because the request is
            // encoded as ASCII.
            int intVal = inputStringBuffer.Length;
            int nRspLen = rsp.OutputResponse.Capacity;

            int response;

            if (IsTcpConnection())
            {
                response = api_RequestTCPIPTrxn(_ipAddressBytes, _portBytes, inReqBuff, ref intVal, transactionType,
                    rsp.PanNumber, rsp.TransactionAmount, rsp.StanNumber, rsp.TransactionDateTime,
                    rsp.ExpirationDate, rsp.TransactionRrn, rsp.AuthCode, rsp.ResponseCode,
                    rsp.TerminalId, rsp.SchemeId, rsp.MerchantId, rsp.AdditionalAmount, rsp.EcrReferenceNumber,
                    rsp.Version, rsp.OutputResponse, ref nRspLen);
            }
            else
            {
                // The serial variant takes one-byte length arrays. OutputResponseLength is 0 here
                // because the builder is still empty.
                response = api_RequestCOMTrxn(_port, _baudRate, 0, 8, 0, inReqBuff, rsp.InputBufferStringLength, transactionType,
                    rsp.PanNumber, rsp.TransactionAmount, rsp.StanNumber, rsp.TransactionDateTime,
                    rsp.ExpirationDate, rsp.TransactionRrn, rsp.AuthCode, rsp.ResponseCode,
                    rsp.TerminalId, rsp.SchemeId, rsp.MerchantId, rsp.AdditionalAmount, rsp.EcrReferenceNumber,
                    rsp.Version, rsp.OutputResponse, rsp.OutputResponseLength);
            }

            _logger.Log(LoggingLevel.TRACE, $"Received response from transaction request API. See below for details.\r\n{rsp}");

            // The result is built from the output buffers whatever the return code was. Callers
            // must check the returned response value.
            var result = rsp.ConvertToTransactionResult();

            // Cleanup
            rsp = null;
            inReqBuff = null;
            intVal = 0;
            nRspLen = 0;

            return (response, result);
        }

        private void SetLogFilePath()
        {
            var path= _settingsService.GetValueString(SettingType.FilePath);
            
            if (string.IsNullOrEmpty(path))
            {
                // GetDirectoryName returns the folder of this plugin assembly, not of the host
                // application's working directory.
                path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)+"\\Logs\\MadaLogs";
            }
            
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            
            // A null terminator is added here, as for the IP and port byte arrays. The return
            // code is only logged and never checked.
            int response = api_SetLogFilePath(Encoding.ASCII.GetBytes(path + "\0"));
            
           _logger.Log(LoggingLevel.TRACE, $"SetLogFilePath() - Attempted to set DLL log path to {path}. API returned code {response}");

        }
        
        private void SetupConnectionSettings()
        {
            // Inverted on purpose: DisablePrinting set to true sends 0 to the terminal.
            _disablePrinting = _settingsService.GetValueBool(SettingType.DisablePrinting) ? 0 : 1;

            var connectionTypeString = _settingsService.GetValueString(SettingType.Connection);

            if (string.Equals(connectionTypeString, "TCP", StringComparison.OrdinalIgnoreCase))
            {
                var ipAddress = _settingsService.GetValueString(SettingType.IPAddress);
                var portString = _settingsService.GetValueString(SettingType.MainPort);

                if (!int.TryParse(portString, out var port))
                {
                    var error = "Port setting is not in the correct format. " + portString + " is not a valid port number";

                    _logger.Log(LoggingLevel.FATAL, error);

                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, error);
                }

                _connectionType = ConnectionType.TCP;
                _ipAddress = ipAddress;
                _port = port;
            }
            else if (string.Equals(connectionTypeString, "USB", StringComparison.OrdinalIgnoreCase))
            {
                var comPort = _settingsService.GetValueString(SettingType.MainPort);
                Regex digitsOnly = new Regex(@"[^\d]");
                // Every non-digit is stripped, so "COM3" becomes 3. A value with no digits, or an
                // empty one, makes int.Parse throw a FormatException instead of an EFTException.
                var parsedComPort = int.Parse(digitsOnly.Replace(comPort, ""));

                _connectionType = ConnectionType.USB;
                _ipAddress = string.Empty; // Not needed
                _port = parsedComPort;
                _baudRate = _settingsService.GetValueInt(SettingType.BaudRate);
            }
            else
            {
                var error = connectionTypeString + " is not valid for this plugin. " +
                              "Only TCP and USB are supported";

                _logger.Log(LoggingLevel.FATAL, error);

                throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, error);
            }
        }

        /// <summary>
        /// There is no native handle to free. Clearing the connection type makes any later
        /// transaction throw through IsTcpConnection.
        /// </summary>
        public void Dispose()
        {
            _logger.Log(LoggingLevel.TRACE, "Disposing Mada SDK wrapper.");

            // Nullify all fields below
            _connectionType = ConnectionType.Unknown;
            _ipAddress = null;
            _port = 0;
            _disablePrinting = 0;
            _baudRate = 0;
            _ipAddressBytes = null;
            _portBytes = null;

            GC.SuppressFinalize(this);

        }
    }
}

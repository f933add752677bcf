/*
 * Drives one payment exchange with a Nepting terminal through the native SDK, and relays questions
 * to a local UI process over TCP. SendAndReceiveAsync sets the library's log options and
 * initialises it, then creates a request and a response message. It saves their native addresses
 * through IStoreService, fills and sends the request, waits for the reply and maps it. When the
 * reply is named "EftRequest", both messages and the library stay open, so
 * SendAndReceiveInteractionAsync can reload the addresses, optionally send a follow-up, and wait
 * on the same response message. ConnectToUIClientAsync writes one UTF-8 message to a loopback
 * socket and returns the reply text, "TIMEOUT" or "ERROR".
 */
using MelveDex.Core;
using MelveDex.Core.Service;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Nepting.Requests;
using MelveDex.Plugin.Nepting.Responses;
using MelveDex.Plugin.Nepting.Services;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Nepting
{
    /// <summary>
    /// Native message handles travel between calls through IStoreService, not through fields; the
    /// only per-call field is _tcpClient.
    /// </summary>
    internal class Dal : IDal
    {
        ISettingsService _settingsService;
        IPluginLogger _pluginLogger;
        INeptingConnectionManager _neptingConnectionManager;
        INeptingMessageHandler _neptingMessageHandler;
        INeptingFieldMapper _neptingFieldMapper;
        /// <summary>
        /// Set and cleared inside RetrieveUIResponseAsync, so it is null between UI calls.
        /// </summary>
        TcpClient _tcpClient;
        ITimeoutService _timeoutService;
        Logger _logger;
        public Dal(ISettingsService settingsService, IPluginLogger pluginLogger, INeptingConnectionManager neptingConnectionManager, INeptingMessageHandler neptingMessageHandler,INeptingFieldMapper neptingFieldMapper)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            _neptingConnectionManager = neptingConnectionManager;
            _neptingMessageHandler = neptingMessageHandler;
            _neptingFieldMapper = neptingFieldMapper;
            // The timeout helper and its logger are built here rather than passed in, so every Dal
            // has its own instances.
            _timeoutService = new TimeoutService();
            _logger = new Logger();
        }

        public async Task<NeptingResponse> SendAndReceiveAsync(object requestObject, IStoreService storeService)
        {
            // Both handles start at IntPtr.Zero so the finally block can tell which messages were
            // actually created before a failure.
            IntPtr request = IntPtr.Zero;
            IntPtr response = IntPtr.Zero;
            NeptingResponse neptingResponse = new NeptingResponse();
            // Init either returns true or throws, so this becomes true only after a successful
            // Init and Close is attempted only then.
            bool connectionStatus = false;
            try
            {
                //Initilize the connection to the Nepting SDK
                int logLevel = _settingsService.GetValueInt(SettingType.ReportDetails);
                string logPath = _settingsService.GetValueString(SettingType.FilePath);
                string eftAdress = _settingsService.GetValueString(SettingType.MessagePort);
                _neptingConnectionManager.SetLogLevel(logLevel);
                _neptingConnectionManager.SetLogPath(logPath);
                connectionStatus = _neptingConnectionManager.Init(eftAdress);

                //create the messges
                _pluginLogger.Log(LoggingLevel.INFO, "Creating request message in Nepting.");
                // Both messages come from the same creator; the response message stays empty until
                // the receive poll fills it.
                request = _neptingMessageHandler.CreateMessage();
                _pluginLogger.Log(LoggingLevel.INFO, "Creating response message in Nepting.");
                response = _neptingMessageHandler.CreateMessage();

                //save the messages to storage for later retrieval
                StoreData newPoolData = new StoreData
                {
                    LastRequestEftAdress = request.ToString("X"),
                    LastResponseEftAddress = response.ToString("X")
                };
                // Addresses are saved as uppercase hex, so a handle at 0x1A2B becomes "1A2B".
                // SendAndReceiveInteractionAsync parses them back with base 16. They are saved
                // before the send, so they are stored even if a later step throws.
                storeService.SaveLastEftAdress(newPoolData);

                //Build the request
                _neptingFieldMapper.SetRequestFields(request, requestObject);
                //Send the request 
                _neptingMessageHandler.SendRequest(request);

                //Check if the response is recieved or not
                var receptionTask = Task.Run(() => _neptingMessageHandler.CheckResponseIsReceived(response));

                // TimeoutValue is stored in seconds and converted to milliseconds here, so 30
                // becomes 30000. The same limit applies again to the retrieve step below.
                int timeoutInterval = _settingsService.GetValueInt(SettingType.TimeoutValue) * 1000;
                // Runs the receive poll on a pool thread; the boolean it returns is not used here.
                await _timeoutService.ExecuteWithTimeoutAsync(receptionTask, timeoutInterval, _logger);

                //Retrieve the response
                var retrieveTask = Task.Run(() => _neptingFieldMapper.RetrieveResponseFieldsFromNepting(response, neptingResponse));

                // Field mapping runs under the same limit. Its result replaces neptingResponse, so
                // the finally block sees the mapped MessageName.
                var result = await _timeoutService.ExecuteWithTimeoutAsync(retrieveTask, timeoutInterval, _logger);
                neptingResponse = result;

                return neptingResponse;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error occurred: {ex.Message}");
                // Rethrowing keeps the original stack trace; cleanup still runs in finally.
                throw;
            }
            finally
            {
                // An "EftRequest" reply leaves both messages and the library alive for
                // SendAndReceiveInteractionAsync. Any other MessageName frees whichever messages
                // exist and closes the library if Init succeeded.
                if (neptingResponse == null || (neptingResponse != null && neptingResponse.MessageName != "EftRequest"))
                {
                    if (request != IntPtr.Zero)
                    {
                        _neptingMessageHandler.ReleaseMessage(request);
                    }
                    if (response != IntPtr.Zero)
                    {
                        _neptingMessageHandler.ReleaseMessage(response);
                    }
                    if (connectionStatus == true)
                    {
                        _neptingConnectionManager.Close();
                    }
                }
            }
        }

        public async Task<NeptingResponse> SendAndReceiveInteractionAsync(object requestObject, IStoreService storeService)
        {
            IntPtr eftRequestMessage = IntPtr.Zero;
            StoreData saleData = storeService.GetEftAdress();
            // Rebuilds the handles from the hex strings SendAndReceiveAsync saved, e.g. "1A2B"
            // gives 6699. No new messages are created and no Init is called; the library opened by
            // the first call is reused.
            IntPtr origRequest = new IntPtr(Convert.ToInt64(saleData.LastRequestEftAdress, 16));
            IntPtr origResponse = new IntPtr(Convert.ToInt64(saleData.LastResponseEftAddress, 16));
            NeptingResponse neptingResponse = new NeptingResponse();
            try
            {
                // A null requestObject sends nothing; the method then only waits for the next
                // message on the original response handle.
                if (requestObject != null)
                {
                    //Interaction request message creation
                    _pluginLogger.Log(LoggingLevel.INFO, "Creating interaction response in Nepting.");
                    // The follow-up message is freed right after sending, so the finally block
                    // only deals with the original pair.
                    eftRequestMessage = _neptingMessageHandler.CreateMessage();

                    //Build the request
                    _neptingFieldMapper.SetRequestFields(eftRequestMessage, requestObject);

                    //Send the request 
                    _neptingMessageHandler.SendRequest(eftRequestMessage);
                    // releasing interaction request message
                    _neptingMessageHandler.ReleaseMessage(eftRequestMessage);
                }
                int timeoutInterval = _settingsService.GetValueInt(SettingType.TimeoutValue) * 1000;
                // Polls the original response handle, so the new reply is read into the message
                // the first call created.
                var receptionTask = Task.Run(() => _neptingMessageHandler.CheckResponseIsReceived(origResponse));

                await _timeoutService.ExecuteWithTimeoutAsync(receptionTask, timeoutInterval, _logger);
                var retrieveTask = Task.Run(() => _neptingFieldMapper.RetrieveResponseFieldsFromNepting(origResponse, neptingResponse));
                var result = await _timeoutService.ExecuteWithTimeoutAsync(retrieveTask, timeoutInterval, _logger);
                
                neptingResponse = result;

                return neptingResponse;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error occurred: {ex.Message}");
                throw;
            }
            finally
            {
                // Same rule as SendAndReceiveAsync: another "EftRequest" keeps everything open for
                // a further round. Close has no connectionStatus guard because the library was
                // opened by the earlier call.
                if (neptingResponse == null || (neptingResponse != null && neptingResponse.MessageName != "EftRequest"))
                {
                    if (origRequest != IntPtr.Zero)
                    {
                        _neptingMessageHandler.ReleaseMessage(origRequest);
                    }
                    if (origResponse != IntPtr.Zero)
                    {
                        _neptingMessageHandler.ReleaseMessage(origResponse);
                    }
                    _neptingConnectionManager.Close();
                }
            }
        }

        /// <summary>
        /// Returns "ERROR" instead of throwing, so the caller always gets a string. A Nepting
        /// question waits Timeout + AuthTimeout from the reply; a MelveDex question uses the
        /// timeout it is given.
        /// </summary>
        public async Task<string> ConnectToUIClientAsync(string requestMessage, NeptingResponse responseNepting, int timeout = 0, bool isMelveDexQuestion = false)
        {
            try
            {
               int timeoutOfconnection;
               if(isMelveDexQuestion == true)
               {
                    timeoutOfconnection = timeout;
               }
               else
               {
                    // Nepting fields are strings: Timeout "60" plus AuthTimeout "30" gives 90,
                    // which WaitForResponseAsync uses as milliseconds. A null field counts as 0. A
                    // non-numeric value throws FormatException, which is caught below.
                    timeoutOfconnection = Convert.ToInt32(responseNepting.Timeout) + Convert.ToInt32(responseNepting.AuthTimeout);
               }
                return await RetrieveUIResponseAsync(requestMessage, timeoutOfconnection);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"ConnectToUIClientAsync Error occurred: {ex.Message}");
                return "ERROR";
            }
        }

        private async Task<string> RetrieveUIResponseAsync(string requestMessage, int timeoutMilliseconds)
        {
            try
            {
                // The UI is expected to listen on the loopback port of the SecondaryPort setting
                // (default 5000). A refused connection is logged and returns "ERROR".
                _tcpClient = new TcpClient("127.0.0.1", _settingsService.GetValueInt(SettingType.SecondaryPort));
                NetworkStream stream = _tcpClient.GetStream();

                byte[] requestData = Encoding.UTF8.GetBytes(requestMessage);
                // The request is written as raw UTF-8 bytes; no length prefix or terminator is
                // added.
                await stream.WriteAsync(requestData, 0, requestData.Length);

                return await WaitForResponseAsync(stream, timeoutMilliseconds);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"RetrieveUIResponseAsync Error occurred: {ex.Message}");
                return "ERROR";
            }
            finally
            {
                // The stream belongs to this client, so closing here also ends any read still
                // pending after a "TIMEOUT".
                _tcpClient?.Close();
                _tcpClient = null;
            }
        }

        private async Task<string> WaitForResponseAsync(NetworkStream stream, int timeoutMilliseconds)
        {
            byte[] buffer = new byte[1024];
            int bytesRead = 0;

            // The wait gets a 10000 ms margin over the caller's timeout, so 35000 becomes 45000
            // ms.
            Task timeoutTask = Task.Delay(timeoutMilliseconds + 10000);

            try
            {
                // Only one read of up to 1024 bytes is made; anything the UI sends beyond that is
                // not read.
                Task<int> readTask = stream.ReadAsync(buffer, 0, buffer.Length);

                if (await Task.WhenAny(readTask, timeoutTask) == readTask)
                {
                    bytesRead = await readTask;
                    // Zero bytes means the UI closed the connection without replying; that case
                    // falls through to "TIMEOUT" rather than "ERROR".
                    if (bytesRead > 0)
                    {
                        return Encoding.UTF8.GetString(buffer, 0, bytesRead);
                    }
                }
                else
                {
                    return "TIMEOUT";
                }
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"WaitForResponseAsync Error occurred: {ex.Message}");
                return "ERROR";
            }

            return "TIMEOUT";
        }
    }
}

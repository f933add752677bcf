// The POS end of the main channel to the terminal (only its interface was there): it sends a
// card service or service request, waits for the terminal's answer, and meanwhile takes from the
// message channel what the terminal asks on the side (receipts, a cashier verification). When the
// terminal asks the cashier something, the waiting call returns a response that says so, and
// ReceiveAsync later takes the terminal's final answer on the same connection.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RenbeNor.Contracts;
using MelveDex.Plugin.RenbeNor.PluginLogger;

namespace MelveDex.Plugin.RenbeNor.DataAccessLayer
{
    /// <summary>
    /// The Dal holds at most one TCP connection and one outstanding read at a time. Message-channel
    /// callbacks write the shared verification and receipt fields under _sync while a send or
    /// receive is waiting.
    /// </summary>
    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        /// <summary>
        /// _sync guards the signal, the verification fields and the receipts, which callbacks may
        /// change while SendAndReceiveAsync or CompleteAsync reads them.
        /// </summary>
        private readonly object _sync = new object();

        private TcpClient _client;
        /// <summary>
        /// _pendingRead is the read started right after writing. Null means no answer is
        /// outstanding, and ReceiveAsync checks this.
        /// </summary>
        private Task<string> _pendingRead;
        private DataContract _pendingRequest;
        /// <summary>
        /// RunContinuationsAsynchronously stops TrySetResult, which is called inside the lock, from
        /// running the waiting send's continuation inline while the lock is still held.
        /// </summary>
        private TaskCompletionSource<bool> _verificationSignal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private bool _verificationRequired;
        private VerificationType _verificationType;
        private string _verificationText;
        private Receipt _merchantReceipt;
        private Receipt _customerReceipt;

        public Dal(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        public async Task<DataContract> SendAndReceiveAsync<T>(DataContract requestObject)
        {
            // Closing first drops any earlier connection and its unread answer, so an exchange
            // left waiting for the cashier is abandoned.
            Close();
            lock (_sync)
            {
                // A completed TaskCompletionSource cannot be reset. A fresh one keeps a
                // verification from the previous request from ending this wait at once.
                _verificationSignal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _verificationRequired = false;
                _verificationText = null;
                _merchantReceipt = null;
                _customerReceipt = null;
                _pendingRequest = requestObject;
            }

            var ip = _settingsService.GetValueString(SettingType.IPAddress);
            var port = _settingsService.GetValueInt(SettingType.MainPort);
            try
            {
                _client = new TcpClient();
                var connect = _client.ConnectAsync(ip, port);
                // If the connect is still pending when the delay ends, the TimeoutException falls
                // into the catch below, which closes the client and rethrows it as a
                // CommunicationFailure.
                if (await Task.WhenAny(connect, Task.Delay(Timeout())) != connect)
                    throw new TimeoutException($"Could not connect to the terminal {ip}:{port}");
                await connect;
                var xml = requestObject.ToXml();
                _pluginLogger.Log(LoggingLevel.TRACE, $"Sending {typeof(T).Name}: {xml}");
                await MessageFraming.WriteAsync(_client.GetStream(), xml);
                // The read starts before any waiting, so the answer is captured whichever task
                // finishes first below.
                _pendingRead = MessageFraming.ReadAsync(_client.GetStream());
            }
            catch (Exception ex)
            {
                Close();
                _pluginLogger.Log(LoggingLevel.ERROR, $"Could not send to the terminal {ip}:{port}: {ex.Message}");
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, $"Could not communicate with the terminal {ip}:{port}", ex);
            }

            // One delay covers both the wait for a verification and CompleteAsync. For example,
            // with TimeoutValue 60, the answer must arrive within 60 s of sending, after up to 60
            // s spent connecting.
            var timeout = Task.Delay(Timeout());
            var first = await Task.WhenAny(_pendingRead, _verificationSignal.Task, timeout);
            // If the answer and the signal are both complete, the answer wins and goes through
            // CompleteAsync.
            if (first == _verificationSignal.Task && !_pendingRead.IsCompleted)
            {
                // The terminal waits for the cashier: the connection stays open for ReceiveAsync.
                lock (_sync)
                {
                    // The response is built under the lock so the verification fields and receipts
                    // form one consistent snapshot.
                    return new CardServiceResponse
                    {
                        ServiceRequestType = requestObject.ServiceRequestType,
                        RequestId = requestObject.RequestId,
                        IsVerificationRequired = true,
                        VerificationType = _verificationType,
                        VerificationText = _verificationText,
                        MerchantReceipt = _merchantReceipt ?? new Receipt(ReceiptType.Merchant, false),
                        CustomerReceipt = _customerReceipt ?? new Receipt(ReceiptType.Customer, false),
                    };
                }
            }
            return await CompleteAsync(timeout);
        }

        public async Task<DataContract> ReceiveAsync<T>()
        {
            // ReceiveAsync only works after a send returned a verification response. CompleteAsync
            // always closes, which nulls _pendingRead, so a second call throws.
            if (_pendingRead == null)
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "No request is waiting for the terminal's answer");
            lock (_sync)
            {
                // With a fresh signal, CompleteAsync reports a verification only if the terminal
                // asks again during this wait. Otherwise the earlier flag alone gives false.
                _verificationSignal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Waiting for the answer to {typeof(T).Name}");
            return await CompleteAsync(Task.Delay(Timeout()));
        }

        public void SetCustomerReceipt(Receipt receipt)
        {
            lock (_sync) _customerReceipt = receipt;
        }

        public void SetMerchantReceipt(Receipt receipt)
        {
            lock (_sync) _merchantReceipt = receipt;
        }

        public void VerificationRequired(VerificationType verificationType, string verificationText)
        {
            lock (_sync)
            {
                _verificationRequired = true;
                _verificationType = verificationType;
                _verificationText = verificationText;
                // Completing the signal is what wakes the waiting send. TrySetResult ignores a
                // second request on the same signal.
                _verificationSignal.TrySetResult(true);
            }
        }

        public void VerificationNotRequired()
        {
            // Only the flag is cleared, so a signal that already fired still counts as a
            // verification unless this runs before the answer is read.
            lock (_sync) _verificationRequired = false;
        }

        public void ErrorCommunicatingWithMessageServer(Exception ex)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"Could not reach the message server; the terminal's receipts and prompts will not arrive: {ex?.Message}");
        }

        /// <summary>Takes the terminal's answer and adds the receipts it printed on the side.</summary>
        private async Task<DataContract> CompleteAsync(Task timeout)
        {
            try
            {
                if (await Task.WhenAny(_pendingRead, timeout) != _pendingRead)
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "The terminal did not answer in time");
                var xml = await _pendingRead;
                if (xml == null)
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "The terminal closed the connection");
                _pluginLogger.Log(LoggingLevel.TRACE, $"Received: {xml}");
                var response = Parse(xml);
                if (response is CardServiceResponse cardServiceResponse)
                {
                    lock (_sync)
                    {
                        // Verification is reported only when the flag is set and the current
                        // signal fired.
                        cardServiceResponse.IsVerificationRequired = _verificationRequired && _verificationSignal.Task.IsCompleted;
                        // When no verification is needed, VerificationType is set to Signature
                        // while IsVerificationRequired stays false.
                        cardServiceResponse.VerificationType = cardServiceResponse.IsVerificationRequired ? _verificationType : VerificationType.Signature;
                        cardServiceResponse.VerificationText = _verificationText;
                        cardServiceResponse.MerchantReceipt = _merchantReceipt ?? new Receipt(ReceiptType.Merchant, false);
                        cardServiceResponse.CustomerReceipt = _customerReceipt ?? new Receipt(ReceiptType.Customer, false);
                    }
                }
                return response;
            }
            catch (EngineException)
            {
                // EngineException instances pass through unchanged. Anything else, such as
                // malformed XML, becomes a CommunicationFailure.
                throw;
            }
            catch (Exception ex)
            {
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not read the terminal's answer", ex);
            }
            finally
            {
                // Closing in finally means each exchange uses its own connection, and the
                // outstanding read is cleared on every path.
                Close();
            }
        }

        private static DataContract Parse(string xml)
        {
            // A document with no root falls to the default case. Invalid XML makes XDocument.Parse
            // throw, and the caller wraps that exception.
            switch (XDocument.Parse(xml).Root?.Name.LocalName)
            {
                case "CardServiceResponse":
                    return DataContract.FromXml<CardServiceResponse>(xml);
                case "ServiceResponse":
                    return DataContract.FromXml<ServiceResponse>(xml);
                default:
                    throw new EFTException(EFTException.EFTErrorCode.UnexpectedDataReceived, "Unexpected message from the terminal");
            }
        }

        private TimeSpan Timeout()
        {
            // A TimeoutValue of 0 makes every delay complete at once, so any wait not already
            // finished times out.
            return TimeSpan.FromSeconds(_settingsService.GetValueInt(SettingType.TimeoutValue));
        }

        private void Close()
        {
            _client?.Close();
            _client = null;
            _pendingRead = null;
        }
    }
}

using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Velnemex.Switch;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using MelveDex.Core;
using Newtonsoft.Json;

namespace MelveDex.Plugin.VelneMex.iPP.Standard {
    /// <summary>
    /// Represents the Velnemex iPP accessory manager
    /// </summary>
    public class EAManagement : EAManagementSwitch, IEAManagement {
        /// <summary>
        /// Registers this plugin's settings on every construction, so the settings service must
        /// accept repeated registrations.
        /// </summary>
        internal EAManagement(IDAL dal, ISettingsService settingsService, IKeyValueStoreService keyValueStoreService) : base(dal, settingsService, keyValueStoreService) {
            Settings.CreateSettings(settingsService);
        }

        /// <summary>
        /// The id suffix keeps settings and stored values separate for each plugin instance, e.g.
        /// id "2" uses "MelveDex.Plugin.VelneMex-2".
        /// </summary>
        public EAManagement(string id) : this(new DAL(), new SettingsService("MelveDex.Plugin.VelneMex-" + id), new KeyValueStoreService("MelveDex.Plugin.VelneMex-" + id)) { }

        /// <summary>
        /// Initiates the connection to the accessory
        /// </summary>
        /// <returns>Task</returns>
        public override async Task InitAsync() {
            await Task.Run(() => {
                Log(Domain.LoggingLevel.INFO, $"{nameof(InitAsync)}()");
                Log(Domain.LoggingLevel.INFO, "Plugin: VelneMex standard");
            });
        }

        /// <summary>
        /// Standard reconnect mechanism
        /// </summary>
        /// <returns>Task</returns>
        public override async Task ReconnectAsync() {
            Log(Domain.LoggingLevel.INFO, "Reconnect");
            await Task.Run(() => { });
        }

        public override async Task TerminateAsync() {
            await Task.Run(() => {
                Log(Domain.LoggingLevel.INFO, $"{nameof(TerminateAsync)}()");
                //
                // Close TCP/IP connections
                //
                dal?.CloseConnection();
            });
        }

        /// <summary>
        /// Gets the barcode reader service
        /// </summary>
        /// <returns>Reader instance</returns>
        public override IBarcodeReaderService GetBarcodeReaderService() {
            Log(Domain.LoggingLevel.INFO, $"{nameof(GetBarcodeReaderService)}()");
            return new BarcodeReader(this);
        }

        public override Domain.EFT.IEFT GetEFT() {
            Log(Domain.LoggingLevel.INFO, $"{nameof(GetEFT)}()");
            return new EFT(this);
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync() {
            Log(Domain.LoggingLevel.INFO, $"{nameof(GetConnectionStatusAsync)}()");

            // A status already marked Active is returned without contacting the terminal; only
            // a non-connected state triggers a ping.
            if (!connectionStatus.Equals(ConnectionStatus.Active)) {
                ConnectionStatus status = ConnectionStatus.Inactive;

                var pingMessage = new PPPRequest {
                    version = 1,
                    message_type = "ping_server",
                };

                var rawRequest = JsonConvert.SerializeObject(pingMessage);

                // Opens a fresh connection with the current address and port settings, so edited
                // settings take effect on the next ping.
                dal.OpenConnection(settingsService);
                var rawResponse = await dal.ProcessTransactionAsync(rawRequest, OnProgressUpdate);

                if (IsConnected(rawResponse)) {
                    status = ConnectionStatus.Active;
                }

                //
                // Store the connection status and notify listeners if the status actually changed
                //
                if (connectionStatus != status) {
                    connectionStatus = status;
                    // Listeners are told only when the status changes, so repeated failed pings
                    // raise no event.
                    OnConnectionStatusChanged(status);

                    Log(Domain.LoggingLevel.DEBUG, "Connection status updated to: " + status.ToString());
                }

                // Not reached when opening, sending or parsing throws, so a failed ping can leave
                // the connection open.
                dal.CloseConnection();

                return status;
            } else {
                return connectionStatus;
            }
        }

        private async Task<string> ProcessTransaction(string rawRequest) {
            dal.OpenConnection(settingsService);
            var rawResponse = await dal.ProcessTransactionAsync(rawRequest, OnProgressUpdate);
            // The connection is opened and closed around each request, so no connection is kept
            // between transactions.
            dal.CloseConnection();

            return rawResponse;
        }

        private bool IsConnected(string rawResponse) {
            if (string.IsNullOrEmpty(rawResponse)) {
                return false;
            }
            var result = JsonConvert.DeserializeObject<PPPResponse>(rawResponse);
            // Only the message type "connection_success" counts as connected; an empty, null or
            // differently typed response yields false.
            return string.Equals(result?.message_type, "connection_success");
        }
    }
}

using System.Threading.Tasks;

namespace MelveDex.Plugin.Moneris.Standard
{

    /// <summary>
    /// Also known as the EAC service or External Accessory Manager. Handles all terminal management requests to the device.
    /// </summary>
    internal class EAMService
    {
        private readonly IDal _dal;

        internal EAMService(IDal dal)
        {
            _dal = dal;
        }

        /// <summary>
        /// Pairs the device with the Moneris server.
        /// </summary>
        /// <param name="pairingCode"></param>
        /// <returns></returns>
        internal async Task<bool> PairDeviceAsync(IRequestHandler requestHandler, string pairingCode)
        {
            var pairTerminalRequest = requestHandler.CreatePairRequest(pairingCode);

            var response = await _dal.ProcessRequestAsync(pairTerminalRequest);
            await _dal.ProcessPairResponse(response);
            return true;
        }

        /// <summary>
        /// Sends a request to the server to unpair the device.
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> UnPairDeviceAsync(IRequestHandler requestHandler)
        {
            var unpairStatusTerminalRequest = requestHandler.CreateUnpairRequest();

            var response = await _dal.ProcessRequestAsync(unpairStatusTerminalRequest);
            await _dal.ProcessUnPairResponse(response);
            return true;
        }

        /// <summary>
        /// Sends a request to update the terminal.
        /// </summary>
        /// <returns></returns>
        internal async Task UpdateAsync(IRequestHandler requestHandler)
        {
            var updateRequest = requestHandler.CreateUpdateTerminal();
            var response = await _dal.ProcessRequestAsync(updateRequest);
            await _dal.ProcessUpdateResponse(response);
        }

        /// <summary>
        /// Sends a request to the server to init the terminal.
        /// </summary>
        /// <returns></returns>
        internal async Task InitTerminalAsync(IRequestHandler requestHandler)
        {
            var initStatusTerminalRequest = requestHandler.CreateInitRequest();
            var response = await _dal.ProcessRequestAsync(initStatusTerminalRequest);
            await _dal.ProcessInitTerminalResponse(response);
        }

        /// <summary>
        /// Sends a request to Moneris to enable/disable tipping.
        /// </summary>
        /// <returns></returns>
        internal async Task SetTipEnablement(IRequestHandler requestHandler)
        {
            var tipRequest = requestHandler.CreateTipEnablementRequest();
            var response = await _dal.ProcessRequestAsync(tipRequest);
            await _dal.ProcessSetTipEnablementResponse(response);
        }
    }
}

/*
 * Exposes Commands.Device.ENHANCED_SIGNATURE as EnhancedSignature, forwarding the
 * Models.CommandsStruct.ENHANCED_SIGNATURE request model, the timeout and session settings
 * unchanged.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class EnhancedSignature : Commands.Device.ENHANCED_SIGNATURE
    {
        public EnhancedSignature(Models.CommandsStruct.ENHANCED_SIGNATURE EnhanceModelRequest, int Timeout, int SessionId = 0, bool IsTrainingMode = false) : base(EnhanceModelRequest, Timeout, SessionId, IsTrainingMode)
        {
        }
    }
}

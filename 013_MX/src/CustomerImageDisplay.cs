/*
 * Exposes Commands.Device.CUSTOM_IMAGE_DSP as CustomerImageDisplay, forwarding the Frequency value
 * and session settings unchanged to the base.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class CustomerImageDisplay : Commands.Device.CUSTOM_IMAGE_DSP
    {
        public CustomerImageDisplay(int  Frequency, int SessionId = 0, bool IsTrainingMode = false) : base(Frequency, SessionId, IsTrainingMode)
        {
        }
    }
}

/*
 * Exposes MX.Commands.Device.CUSTOMER_ID as CustomerID, forwarding the timeout, display text and
 * session settings unchanged.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class CustomerID : MX.Commands.Device.CUSTOMER_ID
    {
        public CustomerID(int Timeout, string DisplayText, int SessionId = 0, bool IsTrainingMode = false) : base(Timeout, DisplayText, SessionId, IsTrainingMode)
        {
        }
    }
}

/*
 * Holds one payment-completed event and one user-input event from the FenleZo SDK; both start as
 * null until set.
 */
using FenleZo;

namespace MelveDex.Plugin.Ixdara.Global.Standard.COM
{
    public class VGEvents
    {
        public PaymentCompletedEvent PaymentCompletedEvent { get; set; }
        public UserInputEvent UserInputEvent { get; set; }

        public VGEvents()
        {
            this.PaymentCompletedEvent = null;
            this.UserInputEvent = null;
        }
    }
}

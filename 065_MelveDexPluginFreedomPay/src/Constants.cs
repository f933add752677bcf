/*
 * Holds fixed request-type names as string constants; DAL.CancelTransaction writes CANCEL into a
 * request's RequestType element, so these values become text sent to the device.
 */
namespace MelveDex.Plugin.FreedomPay
{
    internal class Constants
    {
        public const string SALE = "Sale";
        public const string REFUND = "Refund";
        public const string VOID = "Void";
        public const string PAYMENT = "Payment";
        public const string AUTH = "Auth";
        public const string CAPTURE = "Capture";
        /// <summary>
        /// Editing this text changes the RequestType value that every cancel request carries.
        /// </summary>
        public const string CANCEL = "Cancel";
        public const string CREATE_TOKEN = "CreateToken";
        public const string DELAYED_CHARGES = "DelayedCharges";
        public const string NO_SHOW = "NoShow";
        public const string ACTIVATE = "Activate";
        public const string RELOAD = "Reload";
        public const string INQUIRY = "Inquiry";
        public const string DEACTIVATE = "Deactivate";
    }
}

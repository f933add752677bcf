/*
 * Holds the shared constants the plugin compares against: result and verification codes, offline
 * response codes, TLD tag strings, a field separator and fixed user-facing texts.
 */
namespace MelveDex.Plugin.Nets.Baxi
{
    /// <summary>
    /// These values coincide with the literal Result cases 0, 1, 2, 3 and 99 that
    /// HandleLocalModeEvent switches on.
    /// </summary>
    internal class TransactionResultEnum
    {
        public const int TransactionOK = 0;

        public const int AdminTransactionOK = 1;

        public const int TransactionRejected = 2;

        public const int IsLoyaltyTransaction = 3;

        public const int UnknownResult = 99;
    }

    internal class VerificationCodeEnum
    {
        public const int PIN = 0;

        public const int Signature = 1;

        public const int None = 2;

        public const int Loyalty = 3;

        public const int ConsumerDevice = 4;
    }

    internal class ResponseCodeEnum
    {
        public const string OfflineAccepted = "Y3";

        public const string OfflineDeclined1 = "Z1";

        public const string OfflineDeclined2 = "Z3";
    }

    /// <summary>
    /// These are the same tag strings that HandleTLDReceivedEvent searches for as literals in
    /// ASCII-decoded TLD data.
    /// </summary>
    internal class TLDTag
    {
        public const string CardInsertStatus = "1013";

        public const string CardPan = "3001";

        public const string CardIssuerId = "3002";
    }

    internal class Constants
    {
        /// <summary>
        /// A single non-printable control character, written as a char escape.
        /// </summary>
        public const char FieldSeparator = '\x001C';
    }

    internal class Messages
    {
        public const string DeviceReconnect = "Reconnected to device";

        public const string VerifySignature = "Please verify signature";
    }

    internal class ErrorMessages
    {
        public const string TryToReconnect = "No connection to device - trying to reconnect...";
    }
}

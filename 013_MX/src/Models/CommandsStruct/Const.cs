/*
 * String constants for command names, event names and function groups. CommandConst.Cancel is what
 * MxCommands.SendCommand compares COMMAND against to decide whether a send may skip the shared
 * lock, so it has to equal the "CANCEL" set by the CANCEL model. The request models set their
 * values as literals, so renaming a constant does not change them.
 */
namespace MX.Models.CommandsStruct
{
    public class CommandConst
    {
        public const string Ping = "PING";
        public const string Status = "STATUS";
        public const string ExchangeKey = "EXCHANGE_KEYS";
        /// <summary>
        /// The value is "REGISTER", not the REGISTER_POS type name.
        /// </summary>
        public const string RegisterPos = "REGISTER";
        public const string Cancel = "CANCEL";
        public const string Signature = "SIGNATURE";
        public const string Discovery = "DISCOVERY";
        public const string Authorize = "AUTHORIZE";
        public const string TokeyQuery = "TOKEN_QUERY";

    }

    public class EventConst
    {
        public const string Started = "STARTED";
        public const string Completed = "COMPLETED";
        public const string DownLoading = "DOWNLOADING";
        public const string ReadingCard = "READING_CARD";
        public const string WaitingForPin = "WAITING_FOR_PIN";
        public const string Authorizing = "AUTHORIZING";
        public const string CardInserted = "CARD_INSERTED";

    }

    public class FunctionGroupConst 
    {
        public const string Admin = "ADMIN";
        public const string Device = "DEVICE";
        public const string Session = "SESSION";
        public const string General = "GENERAL";
        public const string Payment = "PAYMENT";
        public const string Report = "REPORT";
    }
}

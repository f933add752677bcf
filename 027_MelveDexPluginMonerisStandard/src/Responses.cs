namespace MelveDex.Plugin.Moneris.Standard
{
    #region Init

    /// <summary>
    /// Reply to a terminal initialise request; JSON is expected to nest the fields under a Receipt
    /// object, so the property name must match that key.
    /// </summary>
    public class InitResponse
    {
        public InitResponseReceipt Receipt { get; set; }
    }

    /// <summary>
    /// Every field is a string, so values such as ResponseCode keep leading zeros and are not
    /// parsed here; callers must convert them.
    /// </summary>
    public class InitResponseReceipt : MonerisBaseResponseReceipt
    {
        public string TransDateTime { get; set; } // Transmission date and time
        public string TerminalId { get; set; } // Terminal ID
        public string Timer { get; set; } // Time Command (If TimerRequest was set to True this field is always returned.)
        public string ResponseCode { get; set; } // Transaction Response
        public string TCRRL { get; set; } // Transaction Cloud Request Response Log
    }

    #endregion

    #region Update

    /// <summary>
    /// Reply to a terminal update; it carries only the shared receipt fields.
    /// </summary>
    public class UpdateResponse
    {
        public UpdateResponseReceipt Receipt { get; set; }
    }

    public class UpdateResponseReceipt : MonerisBaseResponseReceipt
    {

    }

    #endregion 

    #region CHG_TIP_ENABLEMENT

    /// <summary>
    /// Reply to a tip enablement change; unlike its siblings the type has no Response suffix, so
    /// search by this name.
    /// </summary>
    public class TipEnablement
    {
        public TipEnablementReceipt Receipt { get; set; }
    }

    public class TipEnablementReceipt : MonerisBaseResponseReceipt
    {

    }

    #endregion

    #region Pair

    public class PairResponse
    {
        public PairResponseReceipt Receipt { get; set; }
    }

    /// <summary>
    /// Paired is text, not a bool, so callers must compare the string rather than test it directly.
    /// </summary>
    public class PairResponseReceipt : MonerisBaseResponseReceipt
    {
        public string TransDateTime { get; set; } // Transmission date and time
        public string TerminalId { get; set; } // Terminal ID
        public string Timer { get; set; } // Time Command (If TimerRequest was set to True this field is always returned.)
        public string ResponseCode { get; set; } // Transaction Response
        public string TCRRL { get; set; } // Transaction Cloud Request Response Log
        public string PairingToken { get; set; } // The Device's pairing token
        public string MerchantId { get; set; } // Merchant ID
        public string Paired { get; set; } // If paired it will show true.
    }

    #endregion

    #region Unpair

    public class UnpairResponse
    {
        public UnpairResponseReceipt Receipt { get; set; }
    }

    /// <summary>
    /// Token and FriendlyName describe the device that was unpaired, taken from the terminal's
    /// reply.
    /// </summary>
    public class UnpairResponseReceipt : MonerisBaseResponseReceipt
    {
        public string Paired { get; set; } // If paired it will show true.
        public string Token { get; set; } // Pairing Token for the paired device.
        public string FriendlyName { get; set; } // Friendly name of the paired device. The default is the E355 serial number.
    }

    #endregion

    #region CardRead

    public class CardReadResponse
    {
        public CardReadResponseReceipt Receipt { get; set; }
    }

    /// <summary>
    /// The encrypted track fields are passed on as received; their length and padding rules belong
    /// to the service, and nothing here checks them.
    /// </summary>
    public class CardReadResponseReceipt : MonerisBaseResponseReceipt
    {
        public string EncryptedTrack1 { get; set; } // The format is 7777ENCRYPTED_TRACK_1_DATA MUST be the first 39 digits of the track 1. 7777 = Bank Card ID Pad character (42) +PaddingLength.
        public string EncryptedTrack2 { get; set; } // ENCRYPTED_TRACK_2_DATA MUST be the first 37 digits of the track 2.
        public string EncryptedTrack3 { get; set; } // This is a encrypted clear string of the third track of a card. This string must be the exact size 107 and in ASCII HEX format. This is required only for specific interac cards. Please use three 'F' characters as padding if the card does not have a third track.
    }

    #endregion
}

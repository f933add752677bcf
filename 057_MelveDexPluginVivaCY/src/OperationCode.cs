namespace MelveDex.Plugin.VivaCY
{
  /// <summary>
  /// Single-letter operation codes for the terminal protocol. OFFLINETIP and DCCAMOUNT share the
  /// value "J", so a received "J" cannot be mapped back to one of them by value alone.
  /// </summary>
  class OperationCode
  {
    public const string PURCHASE = "A";
    public const string REFUND = "Z";
    public const string REFUND_NO_CARD = "K";
    public const string VOID = "V";
    public const string BATCHCLOSE = "W";
    public const string BATCHTOTALS = "T";
    public const string MOTO = "M";
    public const string PREAUTH = "D";
    public const string PREAUTHINCREM = "P";
    public const string PREAUTHINCREMNOCARD = "Q";
    public const string PREAUTHCOMPLETED = "F";
    public const string PREAUTHVOID = "G";
    public const string OFFLINETIP = "J";
    public const string REPRINT = "S";
    public const string ERROR = "E";
    
    /// <summary>
    /// Message from EFT-Server is followed by a message, from START tag, sent to POS
    /// </summary>
    public const string EFTRESPONS = "R";

    
    /// <summary>
    /// Dynamic Currency Conversion
    /// </summary>
    public const string DCC = "I";

    /// <summary>
    /// Dynamic Currency Conversion
    /// </summary>
    public const string DCCAMOUNT = "J";
  }

}

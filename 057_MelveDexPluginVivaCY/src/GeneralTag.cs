namespace MelveDex.Plugin.VivaCY
{
  /// <summary>
  /// General Tags send to Viva COM
  /// </summary>
  class GeneralTag
  {
    /// <summary>
    /// Mandatory tag that notes the origin of the message. If this field is not present and correct, the message will be deleted by the COM.
    /// </summary>
		public const string SEND = "ECR";

    /// <summary>
    /// Mandatory tag that notes the destination of the message. If this field is not present and correct, the message will be deleted by the COM.
    /// </summary>
    public const string RECEIVE = "MEL";

    /// <summary>
    /// Transaction session number
    /// </summary>
    public const string SESSION = "S";


    /// <summary>
    /// Amount 
    /// </summary>
    public const string AMOUNT = "F";


    /// <summary>
    /// Date and Time
    /// </summary>
    public const string DATETIME = "D";


    /// <summary>
    /// Cash-register number
    /// </summary>
    public const string ECR = "R";


    /// <summary>
    /// Employee number (for administrative purposes)
    /// </summary>
    public const string STAFF = "H";


    /// <summary>
    /// Reference number (receipt number)
    /// </summary>
    public const string RCPTNO = "T";


    /// <summary>
    /// VAT Value
    /// </summary>
    public const string VAT = "G";
    /// <summary>
    /// Custom Tag
    /// </summary>
    public const string ADDITIONAL = "M";

  }
}

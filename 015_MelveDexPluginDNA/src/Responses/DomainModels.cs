/*
 * Data shapes for the terminal's JSON, bound by Newtonsoft through the JsonProperty names.
 * StartTransaction is read from the reply to a start request and supplies the uti.
 * TransactionDetails is the polled outcome, which ResponseHandler maps into the domain response
 * and receipts.
 */
namespace MelveDex.Plugin.DNA.Responses
{
    using Newtonsoft.Json;

    /// <summary>
    /// Name and value pair carried in the DisplayData array of transaction details.
    /// </summary>
    internal class DisplayData
	{
		[JsonProperty("value")]
		public string Value { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }
	}

	/// <summary>
	/// The service reads only Uti; the amount and type fields are deserialized alongside it.
	/// </summary>
	internal class StartTransaction
	{
		[JsonProperty("amountCashback")]
		public int AmountCashback { get; set; }

		[JsonProperty("amountGratuity")]
		public int AmountGratuity { get; set; }

		[JsonProperty("amountTrans")]
		public int AmountTrans { get; set; }

		[JsonProperty("transType")]
		public string TransType { get; set; }

		[JsonProperty("uti")]
		public string Uti { get; set; }
	}

	/// <summary>
	/// String properties start as empty, so keys absent from the JSON leave empty strings rather
	/// than null. An explicit JSON null still sets null.
	/// </summary>
	internal class TransactionDetails
	{
		/// <summary>
		/// When transCancelled is also true, the cancelled flag decides the status.
		/// </summary>
		[JsonProperty("transApproved")]
		public bool TransApproved { get; set; }

		[JsonProperty("transPartiallyApproved")]
		public bool TransPartiallyApproved { get; set; }

		[JsonProperty("transCancelled")]
		public bool TransCancelled { get; set; }

		/// <summary>
		/// Amounts are integer minor units and are divided by 100 when mapped.
		/// </summary>
		[JsonProperty("amountTrans")]
		public int AmountTrans { get; set; }

		[JsonProperty("amountGratuity")]
		public int AmountGratuity { get; set; }

		[JsonProperty("amountCashback")]
		public int AmountCashback { get; set; }

		[JsonProperty("amountDiscount")]
		public int AmountDiscount { get; set; }

		/// <summary>
		/// Mapped through GetTransType; unknown values become TransactionType.Unknown.
		/// </summary>
		[JsonProperty("transType")]
		public string TransType { get; set; } = string.Empty;

		/// <summary>
		/// Copied to Ids.EFTTransactionId. CreateVoidRequest reads an EFTTransactionId as the uti
		/// of the transaction to reverse.
		/// </summary>
		[JsonProperty("uti")]
		public string Uti { get; set; } = string.Empty;

		[JsonProperty("transCurrencyCode")]
		public string CurrencyCode { get; set; } = string.Empty;

		[JsonProperty("terminalId")]
		public string TerminalId { get; set; } = string.Empty;

		[JsonProperty("merchantId")]
		public string MerchantId { get; set; } = string.Empty;

		[JsonProperty("softwareVersion")]
		public string SoftwareVersion { get; set; } = string.Empty;

		[JsonProperty("retrievalReferenceNumber")]
		public string RetrievalReferenceNumber { get; set; } = string.Empty;

		[JsonProperty("transDateTime")]
		public string TransDateTime { get; set; } = string.Empty;

		[JsonProperty("paymentId")]
		public string PaymentId { get; set; } = string.Empty;

		[JsonProperty("responseCode")]
		public string ResponseCode { get; set; } = string.Empty;

		[JsonProperty("stan")]
		public string Stan { get; set; } = string.Empty;

		[JsonProperty("authorisationCode")]
		public string AuthorisationCode { get; set; } = string.Empty;

		[JsonProperty("merchantTokenId")]
		public string MerchantTokenId { get; set; } = string.Empty;

		/// <summary>
		/// Combined with cvmPinVerified to pick the verification method.
		/// </summary>
		[JsonProperty("cvmSigRequired")]
		public bool CvmSigRequired { get; set; }

		[JsonProperty("cvmPinVerified")]
		public bool CvmPinVerified { get; set; }

		[JsonProperty("receiptNumber")]
		public int ReceiptNumber { get; set; }

		[JsonProperty("cardPan")]
		public string CardPan { get; set; } = string.Empty;

		[JsonProperty("cardExpiryDate")]
		public string CardExpiryDate { get; set; } = string.Empty;

		[JsonProperty("cardStartDate")]
		public string CardStartDate { get; set; } = string.Empty;

		[JsonProperty("cardScheme")]
		public string CardScheme { get; set; } = string.Empty;

		[JsonProperty("cardPanSequenceNumber")]
		public string CardPanSequenceNumber { get; set; } = string.Empty;

		[JsonProperty("cardType")]
		public string CardType { get; set; } = string.Empty;

		[JsonProperty("emvAid")]
		public string EmvAid { get; set; } = string.Empty;

		[JsonProperty("emvTsi")]
		public string EmvTsi { get; set; } = string.Empty;

		[JsonProperty("emvTvr")]
		public string EmvTvr { get; set; } = string.Empty;

		[JsonProperty("emvCardholderName")]
		public string EmvCardholderName { get; set; } = string.Empty;

		[JsonProperty("emvCryptogram")]
		public string EmvCryptogram { get; set; } = string.Empty;

		[JsonProperty("emvCryptogramType")]
		public string EmvCryptogramType { get; set; } = string.Empty;

		[JsonProperty("errorCode")]
		public string ErrorCode { get; set; } = string.Empty;

		[JsonProperty("errorText")]
		public string ErrorText { get; set; } = string.Empty;

		[JsonProperty("merchantReference")]
		public string MerchantReference { get; set; } = string.Empty;

		/// <summary>
		/// Defaults to an empty array. DisplayData below has no default and stays null when absent.
		/// </summary>
		[JsonProperty("merchantLocation")]
		public string[] MerchantLocation { get; set; } = new string[] { };

		[JsonProperty("merchantName")]
		public string MerchantName { get; set; } = string.Empty;

		/// <summary>
		/// This key is capitalised, unlike the camelCase keys elsewhere.
		/// </summary>
		[JsonProperty("DisplayData")]
		public DisplayData[] DisplayData { get; set; }
	}
}

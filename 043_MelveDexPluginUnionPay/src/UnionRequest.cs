/*
 * Builds the fixed-width text request for the native payment call. Each field is a char array
 * pre-filled to its width, callers overwrite its characters, and ConstructRequest joins the fields
 * in a set order. LogInfo writes two debug lines, a row of padded field labels and then the values
 * separated by bars, so that the columns line up.
 */
using System.Text;
using MelveDex.Domain;

namespace MelveDex.Plugin.UnionPay
{
	internal class UnionRequest
	{
		private readonly PluginLogger _pluginLogger;

		public char[] ApplicationType { get; set; }
		public char[] PosId { get; set; }
		public char[] OperId { get; set; }
		public char[] TransactionType { get; set; }
		public char[] Amount { get; set; }
		public char[] OriginalTransactionDate { get; set; }
		public char[] OriginalEFTTransactionId { get; set; }
		public char[] OriginalDocumentNumber { get; set; }
		public char[] LRCcheck { get; set; }
		public char[] QRInfo { get; set; }
		public char[] UMSOrderId { get; set; }
		public char[] TransactionId { get; set; }

		public UnionRequest(PluginLogger pluginLogger)
		{
			// These widths and fill characters define the request layout: numeric-looking fields
			// default to '0' and text fields to spaces. Setting an array of another length shifts
			// every later field.
			ApplicationType = Create(2, '0');
			TransactionType = Create(2, ' ');
			PosId = Create(8, ' ');
			OperId = Create(8, ' ');
			Amount = Create(12, '0');
			OriginalTransactionDate = Create(8, '0');
			OriginalEFTTransactionId = Create(12, ' ');
			OriginalDocumentNumber = Create(6, ' ');
			LRCcheck = Create(3, '0');
			QRInfo = Create(50, ' ');
			UMSOrderId = Create(50, ' ');
			TransactionId = Create(50, ' ');

			_pluginLogger = pluginLogger;
		}

		/// <summary>
		/// The output order differs from the constructor's, since TransactionType follows OperId.
		/// With the default widths the result is 211 characters long
		/// (2+8+8+2+12+8+12+6+3+50+50+50).
		/// </summary>
		public string ConstructRequest()
		{
			var sb = new StringBuilder();
			sb.Append(ApplicationType);
			sb.Append(PosId);
			sb.Append(OperId);
			sb.Append(TransactionType);
			sb.Append(Amount);
			sb.Append(OriginalTransactionDate);
			sb.Append(OriginalEFTTransactionId);
			sb.Append(OriginalDocumentNumber);
			sb.Append(LRCcheck);
			sb.Append(QRInfo);
			sb.Append(UMSOrderId);
			sb.Append(TransactionId);
			return sb.ToString();
		}

		/// <summary>
		/// Returns a new array holding size copies of the fill character; for example, Create(3,
		/// '0') gives "000".
		/// </summary>
		private char[] Create(int size, char defult)
		{
			var result = new char[size];
			for (var index = 0; index < result.Length; index++)
			{
				result[index] = defult;
			}
			return result;
		}

		public void LogInfo()
		{
			var logHeader = new StringBuilder();
			logHeader.Append(this.LoggingHelper(TransactionType.Length, "AT"));
			logHeader.Append(this.LoggingHelper(PosId.Length, "PosId"));
			logHeader.Append(this.LoggingHelper(OperId.Length, "OperId"));
			logHeader.Append(this.LoggingHelper(TransactionType.Length, "TT"));
			logHeader.Append(this.LoggingHelper(Amount.Length, "Amount"));
			logHeader.Append(this.LoggingHelper(OriginalTransactionDate.Length, "OTraDate"));
			logHeader.Append(this.LoggingHelper(OriginalEFTTransactionId.Length, "OEFTTId"));
			logHeader.Append(this.LoggingHelper(OriginalDocumentNumber.Length, "ODocNu"));
			logHeader.Append(this.LoggingHelper(LRCcheck.Length, "LRC"));
			logHeader.Append(this.LoggingHelper(QRInfo.Length, "QRInfo"));
			logHeader.Append(this.LoggingHelper(UMSOrderId.Length, "UMSOrderId"));
			logHeader.Append(this.LoggingHelper(TransactionId.Length, "TransactionId"));
			_pluginLogger.Log(LoggingLevel.DEBUG, logHeader.ToString());

			// Each value is followed by a bar, including the last one, which matches the label
			// row's layout.
			var sb = new StringBuilder();
			sb.Append(ApplicationType);
			sb.Append("|");
			sb.Append(PosId);
			sb.Append("|");
			sb.Append(OperId);
			sb.Append("|");
			sb.Append(TransactionType);
			sb.Append("|");
			sb.Append(Amount);
			sb.Append("|");
			sb.Append(OriginalTransactionDate);
			sb.Append("|");
			sb.Append(OriginalEFTTransactionId);
			sb.Append("|");
			sb.Append(OriginalDocumentNumber);
			sb.Append("|");
			sb.Append(LRCcheck);
			sb.Append("|");
			sb.Append(QRInfo);
			sb.Append("|");
			sb.Append(UMSOrderId);
			sb.Append("|");
			sb.Append(TransactionId);
			sb.Append("|");
			_pluginLogger.Log(LoggingLevel.DEBUG, sb.ToString());
		}

		/// <summary>
		/// Pads the label with spaces up to length and then appends a bar. For example,
		/// LoggingHelper(8, "PosId") gives "PosId" plus three spaces and a bar, while a label as
		/// long as or longer than length gets no padding.
		/// </summary>
		private string LoggingHelper(int length, string value)
		{
			var sb = new StringBuilder();
			sb.Append(value);
			for (var index = 0; index < length - value.Length; index++)
			{
				sb.Append(" ");
			}
			sb.Append("|");
			return sb.ToString();
		}
	}
}

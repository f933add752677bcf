/*
 * Decodes the fixed-layout reply of the native payment call into named fields. The bytes become a
 * string through gb2312, where a Chinese character takes two bytes but only one string character.
 * Because of this, fields after a text region that may hold such characters are read at offsets
 * reduced by how many it holds. All parsing happens once in the constructor and the properties
 * return the stored values. Any parse failure is logged and rethrown as an EFTException.
 */
using System;
using System.Text;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System.Text.RegularExpressions;

namespace MelveDex.Plugin.UnionPay
{
	public class UnionResponse
	{
		private readonly PluginLogger _pluginLogger;

		private readonly string tenderType;
		private readonly string cardIssuer;
		private readonly string fullResponse;
		private readonly string returnCode;
		private readonly string bankNo;
		private readonly string cardNo;
		private readonly string traceNo;
		private readonly string amountOut;
		private readonly string respChin;
		private readonly string merchantNo;
		private readonly string terminalNo;
		private readonly string batchNo;
		private readonly string tradeDate;
		private readonly string tradeTime;
		private readonly string tradeRef;
		private readonly string authCode;
		private readonly string setDate;
		private readonly string lrcOut;
		private readonly string erpOrderNo;
		private readonly string transactionStatus;

		public UnionResponse(byte[] unionResponse, PluginLogger pluginLogger)
		{
			this._pluginLogger = pluginLogger;
			try
			{
				// GetEncoding("gb2312") depends on the code pages provider that EAManagement's
				// constructor registers.
				this.fullResponse = Encoding.GetEncoding("gb2312").GetString(unionResponse);

				// A response shorter than 795 characters throws here and ends up as an
				// EFTException through the catch below.
				var trimFromLeft = this.fullResponse.Substring(0, 795);

				// Replace removes every space, including inner ones, not just the padding.
				this.returnCode = trimFromLeft.Substring(0, 2).Replace(" ", "");
				this.bankNo = trimFromLeft.Substring(2, 4).Replace(" ", "");
				this.cardNo = trimFromLeft.Substring(6, 20).Replace(" ", "");
				this.traceNo = trimFromLeft.Substring(26, 6).Replace(" ", "");
				this.amountOut = trimFromLeft.Substring(32, 12).Replace(" ", "");

				// Counts the Han characters in the 40-character message text, and each one pulls
				// later fields one character left. For example, three of them make respChin 37
				// characters long and move merchantNo's start from 84 to 81.
				var hanNumbers = GetHanNumFromString(trimFromLeft.Substring(44, 40));
				this.respChin = trimFromLeft.Substring(44, 40 - hanNumbers).Replace(" ", "");
				this.merchantNo = trimFromLeft.Substring(84 - hanNumbers, 15).Replace(" ", "");
				this.terminalNo = trimFromLeft.Substring(99 - hanNumbers, 8).Replace(" ", "");
				this.batchNo = trimFromLeft.Substring(107 - hanNumbers, 6).Replace(" ", "");
				this.tradeDate = trimFromLeft.Substring(113 - hanNumbers, 4).Replace(" ", "");
				this.tradeTime = trimFromLeft.Substring(117 - hanNumbers, 6).Replace(" ", "");
				this.tradeRef = trimFromLeft.Substring(123 - hanNumbers, 12).Replace(" ", "");
				this.authCode = trimFromLeft.Substring(135 - hanNumbers, 6).Replace(" ", "");
				this.setDate = trimFromLeft.Substring(141 - hanNumbers, 4).Replace(" ", "");
				this.lrcOut = trimFromLeft.Substring(145 - hanNumbers, 3).Replace(" ", "");

				// tenderShift adds the Han characters in the six characters at 154 - hanNumbers,
				// and only tenderType uses it. The main hanNumbers then adds the count for the
				// whole 186-character block from that same start.
				var tenderShift = hanNumbers + GetHanNumFromString(trimFromLeft.Substring(154 - hanNumbers, 6));
				this.tenderType = trimFromLeft.Substring(160 - tenderShift, 3).Replace(" ", "");
				hanNumbers = hanNumbers + GetHanNumFromString(trimFromLeft.Substring(154 - hanNumbers, 186));

				// Each further block adds its own Han count. erpOrderNo and transactionStatus use
				// the total after the block at 340, and cardIssuer, the last three of the 795
				// characters, adds one more block's count.
				hanNumbers = hanNumbers + GetHanNumFromString(trimFromLeft.Substring(340 - hanNumbers, 50));
				this.erpOrderNo = trimFromLeft.Substring(460 - hanNumbers, 50).Replace(" ", "");
				this.transactionStatus = trimFromLeft.Substring(513 - hanNumbers, 1).Replace(" ", "");

				hanNumbers = hanNumbers + GetHanNumFromString(trimFromLeft.Substring(482 - hanNumbers, 50));
				this.cardIssuer = trimFromLeft.Substring(792 - hanNumbers, 3).Replace(" ", "");
			}
			catch (Exception exception)
			{
				this._pluginLogger.Log(LoggingLevel.ERROR, "Error parsing UnionResponse: " + exception.Message);
				throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", exception);
			}
		}

		public string TenderType
		{
			get
			{
				return this.tenderType;
			}
		}

		public string CardIssuer
		{
			get
			{
				return this.cardIssuer;
			}
		}

		public string FullResponse
		{
			get
			{
				return this.fullResponse;
			}
		}

		public string ReturnCode
		{
			get
			{
				return this.returnCode;
			}
		}

		public string BankId
		{
			get
			{
				return this.bankNo;
			}
		}

		public string CardNumber
		{
			get
			{
				return this.cardNo;
			}
		}

		public string TraceId
		{
			get
			{
				return this.traceNo;
			}
		}

		public string Amount
		{
			get
			{
				return this.amountOut;
			}
		}

		public string RespChin
		{
			get
			{
				return this.respChin;
			}
		}

		public string MerchantId
		{
			get
			{
				return this.merchantNo;
			}
		}

		public string TerminalId
		{
			get
			{
				return this.terminalNo;
			}
		}

		public string BatchId
		{
			get
			{
				return this.batchNo;
			}
		}

		public string Date
		{
			get
			{
				return this.tradeDate;
			}
		}

		public string Time
		{
			get
			{
				return this.tradeTime;
			}
		}

		public string EFTTransactioId
		{
			get
			{
				return this.tradeRef;
			}
		}

		public string AuthCode
		{
			get
			{
				return this.authCode;
			}
		}

		public string SetDate
		{
			get
			{
				return this.setDate;
			}
		}

		public string LRCOut
		{
			get
			{
				return this.lrcOut;
			}
		}

		public string ERPOrderNo
		{
			get
			{
				return this.erpOrderNo;
			}
		}

		public string TransactionStatus
		{
			get
			{
				return this.transactionStatus;
			}
		}

		/// <summary>
		/// Tests one character at a time against the CJK ideograph range U+4E00 to U+9FA5 and
		/// returns how many match; an empty string gives 0.
		/// </summary>
		private static int GetHanNumFromString(string str)
		{
			var count = 0;
			var reg = new Regex("^[\u4E00-\u9FA5]{0,}$");
			for (var i = 0; i < str.Length; i++)
			{
				if (reg.IsMatch(str[i].ToString()))
					count++;
			}
			return count;
		}
	}
}

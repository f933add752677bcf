/*
 * Parses a raw NETS terminal reply into a header (ECN, function code, response code) and a
 * dictionary of two-character tags and their values. It then maps that dictionary onto a
 * TransactionResponse or a settlement report Receipt. The constructor does all the parsing once,
 * and every other method only reads the fields and the dictionary it fills; GetValue turns a
 * missing tag into an empty string. When the reply lacks a value, the originating BaseRequest, if
 * one was given, supplies the tender type, total amount and currency. Recovery replies are first
 * cut down by GetRecoveryTransactionData so they parse like a normal reply from offset 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.NETSingapore.NETS;

namespace MelveDex.Plugin.NETSingapore.NETS
{
	internal class NETSResponse
	{
		private readonly string _ecn;
		private readonly string _functionCode;
		private readonly string _responseCode;
		private readonly Dictionary<string, string> _keyValuePairs;
		/// <summary>
		/// May be null, since the two-argument constructor passes null; each use below checks for
		/// it.
		/// </summary>
		private readonly BaseRequest _baseRequest;

		internal NETSResponse(byte[] byteResponse, BaseRequest baseRequest, bool isSerialCommunication, bool isRecovery = false)
		{
			_baseRequest = baseRequest;
			_keyValuePairs = new Dictionary<string, string>();
			// The header starts after a 2-byte prefix, or 3 bytes on serial links. For a
			// non-serial, non-recovery reply the ECN sits at 2..13, the function code at 14..15,
			// the response code at 16..17, the MTI length at 18..19, and the first tag at 20.
			var startIndex = 2;
			if (isSerialCommunication)
			{
				startIndex += 1;
			}

			if (isRecovery)
			{
				// The recovery data is a new array that begins at an ECN, so the header is read
				// from offset 0.
				byteResponse = GetRecoveryTransactionData(byteResponse, startIndex);
				startIndex = 0;
			}

			_ecn = FormattingHelper.GetBytesAsString(byteResponse, startIndex, 12);
			startIndex = startIndex + 12;

			_functionCode = FormattingHelper.GetBytesAsString(byteResponse, startIndex, 2);
			startIndex = startIndex + 2;

			_responseCode = FormattingHelper.GetBytesAsString(byteResponse, startIndex, 2);
			startIndex = startIndex + 2;

			startIndex = startIndex + 2; //skip length of MTI;

			// The loop stops before the last byte, or before the last two on serial links, so
			// trailing bytes are never read as a tag.
			var endIndex = byteResponse.Length - 1;
			if (isSerialCommunication)
			{
				endIndex--; //exclude LRC
			}

			while (startIndex < endIndex)
			{
				// Each field is laid out as a 2-character key, 2 length bytes, the value, and one
				// trailing byte.
				var key = FormattingHelper.GetBytesAsString(byteResponse, startIndex, 2);
				startIndex = startIndex + 2;

				var dataLengthBytes = FormattingHelper.GetBytes(byteResponse, startIndex, 2);
				
				var dataLength = GetDataLength(dataLengthBytes, byteResponse, ref startIndex);

				string value;
				// For function codes 81 and 86, tags starting with N or G are stored as hex text
				// of their raw bytes rather than ASCII. If that read throws, no entry is added and
				// the loop resumes with startIndex at the first value byte.
				if ((_functionCode == "81" || _functionCode == "86") && (key.StartsWith("N") || key.StartsWith("G")))
				{
					try
					{
						value = FormattingHelper.ByteArrayToHexString(FormattingHelper.GetBytes(byteResponse, startIndex, dataLength), false);
					}
					catch
					{
						continue;
					}
				}
				else
				{
					value = FormattingHelper.GetBytesAsString(byteResponse, startIndex, dataLength);
				}

				// Dictionary.Add throws ArgumentException if the same tag appears twice, which
				// ends the parse.
				_keyValuePairs.Add(key, value);
				// The extra 1 steps over the byte after each value, the same byte that
				// GetDataLength's fallback looks for as Constants.SeparatorByte.
				startIndex = startIndex + dataLength + 1;
			}
		}

		/// <summary>
		/// Used when no request is at hand, so amount, tender type and currency fall back to their
		/// defaults.
		/// </summary>
		internal NETSResponse(byte[] byteResponse, bool isSerialCommunication) : this(byteResponse, null, isSerialCommunication)
		{
		}

		private byte[] GetRecoveryTransactionData(byte[] byteResponse, int index)
		{
			// Moves past the 12-byte ECN to the 2-character marker.
			index += 12;

			var recoveredMTI = FormattingHelper.GetBytesAsString(byteResponse, index, 2);
			if (recoveredMTI != "56")
			{
				// Without the "56" marker the reply is a plain one: it is returned from its ECN on,
				// so that parsing from offset 0 reads it as any other reply.
				return FormattingHelper.GetBytes(byteResponse, index - 12, byteResponse.Length - index + 12);
			}

			index += 2;

			index += 15;// skip printCount 0001 + date YYYYMMDD + time HHMMSS

			// Returns everything after the skipped block except the reply's final byte; the
			// constructor then parses this from offset 0.
			return FormattingHelper.GetBytes(byteResponse, index, byteResponse.Length - index - 1);
		}

		private int GetDataLength(byte[] dataLengthBytes, byte[] byteResponse, ref int index)
		{
			int dataLength;
			try
			{
				// The hex text of the two length bytes is read as a decimal number, so bytes whose
				// hex text is "0025" give a length of 25; index then points at the value.
				dataLength = int.Parse(FormattingHelper.ByteArrayToHexString(dataLengthBytes, false));
				index = index + 2;
			}
			catch //In case of character in hex field e.g 01
			{
				// The length is taken as the distance from the value start to the next separator.
				// If no separator follows, IndexOf returns -1 and the length comes out negative.
				var nextSeparatorIndex = Array.IndexOf(byteResponse, Constants.SeparatorByte, index);
				index = index + 2;
				dataLength = nextSeparatorIndex - index;
			}

			return dataLength;
		}

		/// <summary>
		/// Builds a fallback receipt from individual tags, used when the reply carries no RP
		/// receipt text. Missing tags print as empty values.
		/// </summary>
		private Receipt CreateNETSReceipt(int receiptWidth)
		{
			var authorizationStatus = GetAuthorizationStatus();
			var authorizationStatusString = authorizationStatus.ToString().ToUpper();
			var amountName = _functionCode == "I4" ? "Refund Amt:" : "Purchase Amt:";
			return new Receipt
			{
				Lines =
				{
					new ReceiptLine{Line = ReceiptService.AlignLine("Approval Code:", GetValue("01"), receiptWidth)},
					new ReceiptLine{Line = ReceiptService.AlignLine("Merchant ID:", GetValue("D1"), receiptWidth)},
					new ReceiptLine{Line = ReceiptService.AlignLine("Response:", authorizationStatusString, receiptWidth)},
					new ReceiptLine{Line = ReceiptService.AlignLine("Terminal ID:", GetValue("16"), receiptWidth)},
					new ReceiptLine{Line = ReceiptService.AlignLine(amountName, GetTransactionAmount().ToString("F"), receiptWidth)},
					new ReceiptLine{Line = ReceiptService.AlignLine("Date:", GetValue("03"), receiptWidth)},
					new ReceiptLine{Line = ReceiptService.AlignLine("STAN:", GetValue("65"), receiptWidth)},
					new ReceiptLine{Line = ReceiptService.AlignLine("Time:", GetValue("04"), receiptWidth)},
					new ReceiptLine{Line = ReceiptService.AlignLine("Card Name:", GetCardIssuer(), receiptWidth)}
				}
			};

		}

		/// <summary>
		/// Copies tags into the response. Amounts go through StringAmountToDecimal, and text tags
		/// default to empty strings when absent.
		/// </summary>
		internal TransactionResponse ToTransactionResponse(int receiptWidth)
		{
			var response = new TransactionResponse();
			
			response.Ids.TransactionId = _ecn;
			response.Ids.EFTTransactionId = GetEFTTransactionId();
			response.Ids.AdditionalId = GetValue("D7");
			// Date tag 03 and time tag 04 are joined into one string before parsing, so a missing
			// tag shortens that text.
			response.Ids.TransactionDateTime = FormattingHelper.GetDateTime(GetValue("03") + GetValue("04"));
			response.Ids.BatchNumber = GetValue("50");
			response.Ids.MerchantOrderId = GetValue("9H");
			response.Ids.AuthCode = GetValue("01");

			response.CardDetails.CardIssuer = GetCardIssuer();
			response.CardDetails.CardNumber = GetValue("30");
			response.CardDetails.CardExpiryDate = GetValue("31");

			response.AmountBreakdown.TotalAmount = GetTransactionAmount();
			response.AmountBreakdown.CashbackAmount = FormattingHelper.StringAmountToDecimal(GetValue("42"));
			response.AmountBreakdown.SurchargeAmount = FormattingHelper.StringAmountToDecimal(GetValue("41"));

			// Currency is not read from the reply; it is only set when a request was supplied.
			if (_baseRequest != null)
			{
				response.AmountBreakdown.CurrencyCode = _baseRequest.AmountBreakdown.CurrencyCode;
			}

			response.EftMessage = GetValue("02")?.Trim();

			response.AuthorizationStatus = GetAuthorizationStatus();
			response.TransactionType = GetTransactionType();
			response.ResultCode = GetResultCode();
			response.TenderType = GetTenderType();

			// The customer and merchant receipts are built separately, so each keeps its own
			// ReceiptType.
			var receipt = GetReceipt() ?? CreateNETSReceipt(receiptWidth);
			response.CustomerReceipt = receipt;
			response.CustomerReceipt.ReceiptType  = ReceiptType.Customer;

			response.MerchantReceipt = GetReceipt() ?? CreateNETSReceipt(receiptWidth);
			response.MerchantReceipt.ReceiptType = ReceiptType.Merchant;

			response.AdditionalData.Add(new AdditionalData { Key = "Bank", Value = "NETS" });
			return response;
		}
		
		/// <summary>
		/// Builds a settlement (ZReport) or pre-settlement report. Its header line comes from tag
		/// 02, followed by one aligned line per Constants.ReportDictionary entry present in the
		/// reply.
		/// </summary>
		internal Receipt ToReportResponse(int receiptWidth, ReceiptType receiptType)
		{
			var receipt = new Receipt(receiptType);
			_keyValuePairs.TryGetValue("02", out var receiptHeader);
			var receivedReceiptHeaderTag = receiptType == ReceiptType.ZReport ? "NETS Settlement Result: " :
				"NETS PreSettlement Result: ";

			receipt.Lines.Add(new ReceiptLine { Line = receivedReceiptHeaderTag });
			receipt.Lines.Add(new ReceiptLine { Line = receiptHeader?.Trim() });
			receipt.Lines.Add(new ReceiptLine());

			foreach (var pair in Constants.ReportDictionary)
			{
				_keyValuePairs.TryGetValue(pair.Key, out var value);

				// Tags that are absent or not integers are left off the report.
				if (!int.TryParse(value, out var rawAmt))
				{
					continue;
				}

				// N tags print as a plain integer, so "0005" prints as 5; other tags print as a
				// decimal amount with two places.
				var finalAmt = pair.Key.StartsWith("N") ? rawAmt.ToString() : FormattingHelper.StringAmountToDecimal(value).ToString("F");
				receipt.Lines.Add(new ReceiptLine
				{
					Line = ReceiptService.AlignLine(pair.Value + ":", finalAmt, receiptWidth)
				});
			}
			receipt.Lines.Add(new ReceiptLine());
			return receipt;
		}


		private string GetValue(string key)
		{
			return _keyValuePairs.TryGetValue(key, out var value)
				? value
				: string.Empty;
		}

		/// <summary>
		/// Splits the terminal's RP text on newlines into a fresh Receipt on each call. It returns
		/// null when RP is absent or blank, which lets callers fall back to CreateNETSReceipt.
		/// </summary>
		private Receipt GetReceipt()
		{
			if (_keyValuePairs.TryGetValue("RP", out var receiptTag))
			{
				if (string.IsNullOrWhiteSpace(receiptTag))
				{
					return null;
				}
				
				var receiptLines = receiptTag.Split('\n');
				if (receiptLines.Length == 0)
				{
					return null;
				}

				var returnReceipt = new Receipt();
				foreach (var receiptLine in receiptLines)
				{
					returnReceipt.Lines.Add(new ReceiptLine { Line = receiptLine });
				}
				return returnReceipt;
			}

			return null;
		}

		/// <summary>
		/// Prefers tag D2 over L7, and returns empty when neither is present.
		/// </summary>
		private string GetCardIssuer()
		{
			if (_keyValuePairs.TryGetValue("D2", out var cardSchemeValOut))
			{
				return cardSchemeValOut;
			}

			if (_keyValuePairs.TryGetValue("L7", out var cardLabelVal))
			{
				return cardLabelVal;
			}

			return string.Empty;
		}

		/// <summary>
		/// Function codes fix the tender type; any other code defers to the request, and to Unknown
		/// without one.
		/// </summary>
		private TenderType GetTenderType()
		{
			switch (_functionCode)
			{
				case "I4":
				case "I0":
				case "I1":
					return TenderType.MOTO;
				case "I7":
				case "I8":
					return TenderType.Credit;
			}

			return _baseRequest?.TenderType ?? TenderType.Unknown;
		}

		/// <summary>
		/// Prefers tag 40, then the request's total, then zero.
		/// </summary>
		private decimal GetTransactionAmount()
		{
			var amountVal = GetValue("40");
			if (!string.IsNullOrEmpty(amountVal))
			{
				return FormattingHelper.StringAmountToDecimal(amountVal);
			}

			return _baseRequest?.AmountBreakdown.TotalAmount ?? decimal.Zero;
		}

		/// <summary>
		/// Prefers tag 65 (also printed as STAN) over A1.
		/// </summary>
		private string GetEFTTransactionId()
		{
			if (_keyValuePairs.TryGetValue("65", out var value))
			{
				return value;
			}

			if (_keyValuePairs.TryGetValue("A1", out var altValue))
			{
				return altValue;
			}

			return string.Empty;
		}

		private TransactionType GetTransactionType()
		{
			switch (_functionCode)
			{
				case "30"://Terminal Sale
				case "I0"://NETS Sale
				case "I7"://SLAMCash Sale
					return TransactionType.Purchase;
				case "I4"://NETS Refund
					return TransactionType.Refund;
				case "I1"://NETS Void
				case "13":
					return TransactionType.Void;
			}

			return TransactionType.Unknown;
		}

		private ResultCode GetResultCode()
		{
			// Only response codes 00 and 51 count as success, independent of the authorization
			// status.
			switch (_responseCode)
			{
				case "00":
				case "51":
					return ResultCode.Success;
				default:
					return ResultCode.Error;
			}
		}

		/// <summary>
		/// Approval needs both tag HC and the response code to be "00". "US" in either one means
		/// user rejection, and anything else, including a missing HC, is declined.
		/// </summary>
		private AuthorizationStatus GetAuthorizationStatus()
		{
			var hostCodeVal = GetValue("HC");
			if (hostCodeVal == "00" && _responseCode == "00")
			{
				return AuthorizationStatus.Approved;
			}

			if (hostCodeVal == "US" || _responseCode == "US")
			{
				return AuthorizationStatus.UserRejected;
			}

			return AuthorizationStatus.Declined;
		}

		public override string ToString()
		{
			var messageBodyString = "";
			if (_keyValuePairs != null)
			{
				messageBodyString = String.Join(", ", _keyValuePairs.Select(kv => "{" + kv.Key + ":" + kv.Value + "}"));
			}
			return "[NETSResponse: ECN=" + _ecn + "; FunctionCode=" + _functionCode + "; ResponseCode=" + _responseCode + "; MessageBody={" + messageBodyString + "}";
		}

	}
}

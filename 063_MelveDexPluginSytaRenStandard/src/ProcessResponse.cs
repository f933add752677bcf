/*
 * Parses a semicolon-delimited terminal reply into a TransactionResponse. The requested
 * transaction type picks one of four positional layouts, which copy fields into a SytaRenResponse.
 * Shared helpers then convert the amount, currency, authorization status, result code, tender
 * type, verification method, timestamp and receipts. CheckValue turns any missing position into an
 * empty string, so short replies still map. Any failure other than an EngineException is rethrown
 * as an EFTException.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.SytaRen.Standard
{
	internal static class ProcessResponse
	{
		/// <summary>
		/// The steps run in a fixed order: split, map by layout, convert fields, then build
		/// receipts last. Receipts come last because the mandatory-print checks read the response
		/// as filled so far.
		/// </summary>
		public static TransactionResponse GetTransactionResponse(string response, TransactionType type, BaseRequest baseRequest, PluginLogger pluginLogger)
		{
			try
			{
				// Split the response on semicolons
				string[] splitList = response.Split(';');

				// Mapping the response to an SytaRenObject
				SytaRenResponse sytaRenObject = new SytaRenResponse();
				// A null baseRequest is allowed and gives a response built without the request's
				// data.
				TransactionResponse transactionResponse = baseRequest == null ? new TransactionResponse() : new TransactionResponse(baseRequest);
				transactionResponse.AmountBreakdown = new AmountBreakdown();

				// A type outside these four skips every mapper and keeps the default-constructed
				// SytaRenResponse, so the later steps work on its default property values.
				if (type == TransactionType.Unknown)
				{
					// Response is used to ask the card terminal the result of the last transaction.
					sytaRenObject = LastTransactionResponseToSytaRenObject(splitList);
				}
				else if (type == TransactionType.Refund)
				{
					sytaRenObject = RefundResponseToSytaRenObject(splitList);
				}
				else if (type == TransactionType.Void)
				{
					sytaRenObject = VoidResponseToSytaRenObject(splitList);
				}
				else if (type == TransactionType.Purchase)
				{
					sytaRenObject = PaymentResponseToSytaRenObject(splitList);
				}
				// Try to parse the amount to decimal
				if (!decimal.TryParse(sytaRenObject.Amount, out decimal amount))
				{
					// A malformed amount is logged but does not stop parsing, because TryParse has
					// already set amount to 0.
					pluginLogger.Log(LoggingLevel.ERROR, "Amount received from SytaRen is malformed, Amount: " + sytaRenObject.Amount);
				}

				// The last-transaction reply is not divided by 100, so a parsed "1220" stays 1220
				// on that path.
				transactionResponse.AmountBreakdown.TotalAmount = amount;
				//Divide by 100 to remove the 2 digits that the sytaren devices send to emulate decimals (eksample 1220 here = 12.20)
				if (type != TransactionType.Unknown)
					transactionResponse.AmountBreakdown.TotalAmount /= 100;

				// Each layout reads currency from its own position: 36 for last transaction, 46
				// for refund, 41 for void and 57 for purchase. When that field is empty, the
				// receipt text is searched for an AMOUNT line instead.
				if (string.IsNullOrEmpty(sytaRenObject.ReceiptObject.Currency))
					transactionResponse.AmountBreakdown.CurrencyCode = GetCurrencyCodeFromReceipt(sytaRenObject.Receipt, pluginLogger);
				else
				{
					// An exception thrown by the currency lookup here is not caught locally, so
					// the outer handler deals with it.
					transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(sytaRenObject.ReceiptObject.Currency);
				}

				// The last-transaction layout always sets this text to "SUCCESSFUL", so that path
				// is always reported as Approved.
				transactionResponse.AuthorizationStatus = GetAuthStatus(sytaRenObject.DescriptiveInformation, pluginLogger);

				transactionResponse.EftMessage = sytaRenObject.DescriptiveInformation;
				transactionResponse.Ids.EFTTransactionId = sytaRenObject.Stan;
				transactionResponse.CardDetails.CardNumber = sytaRenObject.CardData;
				// Only the exact text "OK" counts as success, and the last-transaction layout
				// always supplies it.
				transactionResponse.ResultCode = GetResultCode(sytaRenObject.Result);

				// Parsing card type into an EFT.TenderType, card brand is not provided
				transactionResponse.TenderType = GetTenderType(sytaRenObject.AcquirerCode);

				// Set to null whatever the constructor copied in, so only EFTTransactionId carries
				// the terminal's STAN.
				transactionResponse.Ids.TransactionId = null;
				// The type comes from the receipt's operation field, not from the type parameter,
				// so a reply can report a different type than the one requested.
				transactionResponse.TransactionType = GetTransactionType(sytaRenObject.ReceiptObject.OperationType);
				// The SytaRenResponse TransactionType field is passed as the entry method ("ICC"
				// or "MAG"), and MOD is passed as the online or offline mode.
				transactionResponse.VerificationMethod = GetVerificationMethod(sytaRenObject.TransactionType, sytaRenObject.ReceiptObject.MOD);
				// The last-transaction layout fills neither Date nor Time, so GetDateTime fails
				// inside its own catch and returns an empty string.
				transactionResponse.Ids.TransactionDateTime = GetDateTime(sytaRenObject.ReceiptObject.Date, sytaRenObject.ReceiptObject.Time);
				transactionResponse.Token = sytaRenObject.Token;

				transactionResponse.CustomerReceipt = CreateReceipt(sytaRenObject.Receipt, ReceiptType.Customer, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse));
				transactionResponse.MerchantReceipt = CreateReceipt(sytaRenObject.Receipt, ReceiptType.Merchant, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse));

				return transactionResponse;
			}
			catch (EngineException)
			{
				// EngineException passes through unwrapped, so callers still see the engine's own
				// error instead of a generic parse error.
				throw;
			}
			catch (Exception e)
			{
				// Every other exception, including index or null errors from the helpers, is
				// wrapped with the original kept as the inner exception.
				throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
			}
		}

		/// <summary>
		/// Get DateTime from 2 seperate strings for date and time
		/// </summary>
		private static string GetDateTime(string date, string time)
		{
			// Example: date "19/08/14" and time "13:30" become 2014-08-19 13:30 local time, which
			// is then converted to UTC.
			try
			{
				// Parts are read day first, so dateSplit is [day, month, two-digit year].
				string[] dateSplit = date.Split('/');//Weird SYTAREN use / here instead of -
				string[] timeSplit = time.Split(':');
				DateTime dateTime = new DateTime(
						Convert.ToInt32(dateSplit[2]) + 2000,//year is sent with two digits
						Convert.ToInt32(dateSplit[1]),
						Convert.ToInt32(dateSplit[0]),
						Convert.ToInt32(timeSplit[0]),
						Convert.ToInt32(timeSplit[1]),
						0, DateTimeKind.Local
					).ToUniversalTime();
				// The string is formatted with the current culture's default DateTime format.
				return dateTime.ToString();
			}
			catch
			{
				// Any missing part, non-numeric value, invalid date or null input gives an empty
				// string instead of an exception.
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns the first match only. An unknown code, or no AMOUNT line at all, gives
		/// CurrencyCode.Unknown.
		/// </summary>
		private static CurrencyCode GetCurrencyCodeFromReceipt(string receipt, PluginLogger pluginLogger)
		{
			// We expect the line to be "AMOUNT <CurrencyCode>". eg AMOUNT DKK
			string text = @".*AMOUNT\s*([A-Z]*)";
			// The group captures only capital letters after AMOUNT, so "AMOUNT DKK" yields "DKK",
			// and "AMOUNT 12.00" yields an empty capture.
			foreach (Match match in Regex.Matches(receipt, text))
			{
				try
				{
					return CurrencyCodeService.Instance.GetCurrencyCode(match.Groups[1].Value);
				}
				catch
				{
					// Lookup failures, such as an empty capture, are logged as warnings and do not
					// stop parsing.
					pluginLogger.Log(LoggingLevel.WARNING, "could not parse receipt to get currency code");
					return CurrencyCode.Unknown;
				}
			}
			return CurrencyCode.Unknown;
		}

		public static SytaRenResponse LastTransactionResponseToSytaRenObject(string[] splitList)
		{
			return new SytaRenResponse()
			{
				Receipt = CheckValue(splitList, 0),
				TransactionType = CheckValue(splitList, 14),    //Purchase, report with amount and time stamps or report without amounts
				Amount = CheckValue(splitList, 37),
				Result = "OK", //Because we always get an "OK" response regardless of the transactionstatus
				DescriptiveInformation = "SUCCESSFUL", //Because we always get an "OK" response regardless of the transactionstatus
				CardData = CheckValue(splitList, 19), //MaskedPAN
				Stan = CheckValue(splitList, 12), //System Trace Audit Number
				ReceiptObject = new Receipt()
				{
					OperationType = CheckValue(splitList, 4), // Indicating payment, refund or void
					MOD = CheckValue(splitList, 13),
					Currency = CheckValue(splitList, 36),
				}
			};
		}

		/// <summary>
		/// The checks run in order, so a text containing both CANCELLED and SUCCESSFUL is reported
		/// as Cancelled. Matching is by substring and case-sensitive.
		/// </summary>
		private static AuthorizationStatus GetAuthStatus(string info, PluginLogger pluginLogger)
		{
			if (info.Contains("CANCELLED"))
				return Domain.EFT.AuthorizationStatus.Cancelled;

			if (info.Contains("SUCCESSFUL"))
				return Domain.EFT.AuthorizationStatus.Approved;

			if (info.Contains("DECLINED"))
				return Domain.EFT.AuthorizationStatus.Declined;

			pluginLogger.Log(LoggingLevel.WARNING, "Authorization status not recognized");
			return Domain.EFT.AuthorizationStatus.None;
		}

		/// <summary>
		/// Example: ("ICC", "Online") gives OnlinePIN, ("MAG", "Offline") gives
		/// MagneticStripeAndSignature, and any other method, including an empty one, gives CNP. The
		/// comparisons are exact and case-sensitive.
		/// </summary>
		private static EFTVerificationMethod GetVerificationMethod(string method, string mod)
		{
			if (string.Equals(method, "ICC"))
			{
				if (string.Equals(mod, "Online"))
					return EFTVerificationMethod.OnlinePIN;

				return EFTVerificationMethod.OfflinePIN;
			}

			if (string.Equals(method, "MAG"))
			{
				if (string.Equals(mod, "Online"))
					return EFTVerificationMethod.MagneticStripe;

				return EFTVerificationMethod.MagneticStripeAndSignature;
			}

			return EFTVerificationMethod.CNP;
		}

		/// <summary>
		/// Exact matches are tried first. The final substring check then catches texts such as
		/// "REVERSAL COMPLETED", and anything else maps to Unknown.
		/// </summary>
		private static Domain.EFT.TransactionType GetTransactionType(string type)
		{
			if (string.Equals(type, "REVERSAL"))
				return Domain.EFT.TransactionType.Void;

			if (string.Equals(type, "REFUND"))
				return Domain.EFT.TransactionType.Refund;

			if (string.Equals(type, "PURCHASE"))
				return Domain.EFT.TransactionType.Purchase;

			if (type.Contains("REVERSAL")) //Because sytaren sends the following as status after void: REVERSAL COMPLETED
				return Domain.EFT.TransactionType.Void;

			return Domain.EFT.TransactionType.Unknown;
		}

		private static ResultCode GetResultCode(string authCode)
		{
			if (string.Equals(authCode, "OK"))
				return ResultCode.Success;

			return ResultCode.Error;
		}

		// Mapping card types to EFT.TenderType 
		private static TenderType GetTenderType(string code)
		{
			// Only the purchase layout assigns AcquirerCode. There, "00" means Credit and every
			// other non-empty code means Debit.
			if (string.IsNullOrEmpty(code))
			{
				return TenderType.Unknown;
			}
			else if (string.Equals(code, "00"))
			{
				return TenderType.Credit;
			}
			else
			{
				return TenderType.Debit;
			}
		}

		/// <summary>
		/// The same receipt text is used for both customer and merchant copies. It is split on LF
		/// only, so an empty receipt gives one empty line, and any CR stays at the end of each
		/// line.
		/// </summary>
		private static Domain.EFT.Receipt CreateReceipt(string receipt, ReceiptType type, bool mandatory)
		{
			Domain.EFT.Receipt tree = new Domain.EFT.Receipt(type, mandatory)
			{
				Lines = new List<ReceiptLine>()
			};

			string[] receiptArray = receipt.Split('\n');

			foreach (string line in receiptArray)
			{
				tree.Lines.Add(new ReceiptLine { Line = line });
			}

			return tree;
		}

		/// <summary>
		/// Refund positions differ from the purchase layout. For example, STAN is read at 22 and
		/// currency at 46.
		/// </summary>
		private static SytaRenResponse RefundResponseToSytaRenObject(string[] splitList)
		{
			return new SytaRenResponse()
			{
				TerminalID = CheckValue(splitList, 0),
				Amount = CheckValue(splitList, 1),
				Result = CheckValue(splitList, 2),
				DescriptiveInformation = CheckValue(splitList, 3),
				Receipt = CheckValue(splitList, 4),
				Token = CheckValue(splitList, 5),
				CardData = CheckValue(splitList, 6),
				TransactionType = CheckValue(splitList, 7),
				AuthorizationCode = CheckValue(splitList, 8),
				Stan = CheckValue(splitList, 22),
				ReceiptObject = new Receipt()
				{
					OperationType = CheckValue(splitList, 14),
					MOD = CheckValue(splitList, 23),
					Currency = CheckValue(splitList, 46),
					Date = CheckValue(splitList, 19),
					Time = CheckValue(splitList, 20),
				},
			};
		}

		/// <summary>
		/// The void layout sets neither Token, AcquirerCode, TransactionType nor MOD. Those fields
		/// keep their defaults, which then feed the tender type and verification method.
		/// </summary>
		private static SytaRenResponse VoidResponseToSytaRenObject(string[] splitList)
		{
			return new SytaRenResponse()
			{
				TerminalID = CheckValue(splitList, 0),
				Amount = CheckValue(splitList, 1),
				Result = CheckValue(splitList, 2),
				DescriptiveInformation = CheckValue(splitList, 3),
				Receipt = CheckValue(splitList, 5),
				CardData = CheckValue(splitList, 24),
				AuthorizationCode = CheckValue(splitList, 20),
				Stan = CheckValue(splitList, 17),
				ReceiptObject = new Receipt()
				{
					OperationType = CheckValue(splitList, 9),
					Currency = CheckValue(splitList, 41),
					Date = CheckValue(splitList, 14),
					Time = CheckValue(splitList, 15),
				},
			};
		}	
		
		/// <summary>
		/// This is the full purchase layout, covering positions 0 through 63. Positions 59 to 63
		/// are optional extras.
		/// </summary>
		private static SytaRenResponse PaymentResponseToSytaRenObject(string[] splitList)
		{
			return new SytaRenResponse()
			{
				TerminalID = CheckValue(splitList, 0),
				Amount = CheckValue(splitList, 1),
				Result = CheckValue(splitList, 2),
				DescriptiveInformation = CheckValue(splitList, 3),
				AcquirerCode = CheckValue(splitList, 4),
				Receipt = CheckValue(splitList, 5),
				BlankField = CheckValue(splitList, 6),
				Token = CheckValue(splitList, 7),
				CardData = CheckValue(splitList, 8),
				TransactionType = CheckValue(splitList, 9),
				AuthorizationCode = CheckValue(splitList, 10),
				HostDateTime = CheckValue(splitList, 11),
				AcquirerID = CheckValue(splitList, 12),
				Stan = CheckValue(splitList, 13),
				HostProgressiveNumber = CheckValue(splitList, 14),
				ActionCode = CheckValue(splitList, 15),
				ConversionRate = CheckValue(splitList, 16),
				TransactionCurrencyCode = CheckValue(splitList, 17),
				Transaction = CheckValue(splitList, 18),
				AmountRightAligned = CheckValue(splitList, 19),
				DecimalDigits = CheckValue(splitList, 20),
				ReferralMerchantNumber = CheckValue(splitList, 21),
				ReferralTelephoneNumber = CheckValue(splitList, 22),

				ReceiptObject = new Receipt()
				{
					ReceiptHeader = CheckValue(splitList, 23),
					ReceiptAddressLine1 = CheckValue(splitList, 24),
					OperationType = CheckValue(splitList, 25),
					SignatureVerificationIndicator = CheckValue(splitList, 26),
					CardType = CheckValue(splitList, 27),
					MerchantNumber = CheckValue(splitList, 28),
					AIIC = CheckValue(splitList, 29),
					// Date format dd/mm/yy e.g 19 AUG 2014 is 19/08/14
					Date = CheckValue(splitList, 30),
					// Time format hh:mm e.g. 13:30
					Time = CheckValue(splitList, 31),
					TML = CheckValue(splitList, 32),
					STAN = CheckValue(splitList, 33),
					MOD = CheckValue(splitList, 34), // MODE table, Online, Offline
					BC = CheckValue(splitList, 35),
					AUT = CheckValue(splitList, 36),
					OPER = CheckValue(splitList, 37),
					AuthResponseCode = CheckValue(splitList, 38),
					ActionCode = CheckValue(splitList, 39),
					PAN = CheckValue(splitList, 40),
					PANSequenceNumber = CheckValue(splitList, 41),
					ApplicationID = CheckValue(splitList, 42),
					ApplicationPreferredName = CheckValue(splitList, 43),
					ATC = CheckValue(splitList, 44),
					TCC = CheckValue(splitList, 45),
					TT = CheckValue(splitList, 46),
					TrCC = CheckValue(splitList, 47),
					UN = CheckValue(splitList, 48),
					TVR = CheckValue(splitList, 49),
					TC = CheckValue(splitList, 50),
					IAD = CheckValue(splitList, 51),
					AAC = CheckValue(splitList, 52),
					ReceiptFooter = CheckValue(splitList, 53),
					CourtesyMessage = CheckValue(splitList, 54),
					ResultText = CheckValue(splitList, 55),
					VerificationMethod = CheckValue(splitList, 56),
					Currency = CheckValue(splitList, 57),
					Amount = CheckValue(splitList, 58),

					LocalAmountAndCurrency = CheckValue(splitList, 59), // if available
					ExchangeRate = CheckValue(splitList, 60), // if available
					MarkUpOnExchangeRate = CheckValue(splitList, 61), // if available
					TransactionCurrencyAndAmount = CheckValue(splitList, 62), // if available
					TermsAndConditions = CheckValue(splitList, 63), // if available
				},
			};
		}

		/// <summary>
		/// Any index past the end of the split reply yields an empty string, so a truncated reply
		/// maps its missing fields to empty values instead of failing.
		/// </summary>
		private static string CheckValue(string[] splitList, int i)
		{
			try
			{
				return splitList[i];
			}
			catch
			{
				return string.Empty;
			}
		}
	}
}

/*
 * Converts a FenleZo payment result, together with an integer status code and a message, into the
 * plugin's TransactionResponse. ProcessTransactionResponse is the entry point. A status other than
 * 0 goes to NotSuccessful, which maps each StatusCode to a result code and an authorization
 * status. A status of 0 copies IDs, card details, amounts and receipts, and translates SDK enums
 * through the small static switch helpers. Receipts either come from the SDK's plain text with the
 * shared left indentation removed, or are rebuilt as 40-column aligned lines from payment fields
 * and EMV tags.
 */
using System;
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Ixdara.Global.Standard.COM
{
	/// <summary>
	/// Every member is static and the class keeps no state, so its methods can be called in any
	/// order and from any caller.
	/// </summary>
	internal class ResponseHandler
	{
		/// <summary>
		/// The status and message default to 0 and empty, so a caller that passes only the payment
		/// takes the success path. The status is a StatusCode value cast to int.
		/// </summary>
		public static TransactionResponse ProcessTransactionResponse(PluginLogger pluginLogger, FenleZo.Payment response, Boolean format, BaseRequest lsRequest = null, 
			int status = 0, string message = "")
		{
			// Any nonzero status returns here, and none of the fields below are filled. For
			// example, -11 (Cancelled) gives Error with UserRejected.
			if (status != (int)StatusCode.Success) return NotSuccessful(status, lsRequest, response, message, pluginLogger);

			// With no request, a blank response is used, so nothing from a request is carried
			// over.
			var transactionResponse = lsRequest == null ? new TransactionResponse() : new TransactionResponse(lsRequest);

			pluginLogger.Log(LoggingLevel.INFO, "GetRawTransactionAsync()");

			transactionResponse.Ids.TransactionId = response.LocalPaymentId;
			transactionResponse.Ids.EFTTransactionId = response.PaymentId;
			transactionResponse.Ids.TransactionDateTime = response.Timestamp;
			transactionResponse.Ids.AdditionalId = response.AppSpecificData;
			// A null merchant ID or auth code becomes an empty string, while the IDs above are
			// copied as they come, nulls included.
			transactionResponse.Ids.MerchantOrderId = response.MerchantId != null ? response.MerchantId : "";
			transactionResponse.Ids.AuthCode = response.AuthCode != null ? response.AuthCode : "";

			// Without card information, the card fields stay as the new response set them, and the
			// formatted receipt path below is skipped as well.
			if (response.CardInformation != null) // if user cancels there won't be a cardinformation
			{
				transactionResponse.CardDetails.CardNumber = response.CardInformation.CardPan;
				transactionResponse.CardDetails.CardExpiryDate = response.CardInformation.CardExpiry != null ? response.CardInformation.CardExpiry : "";
				transactionResponse.CardDetails.CardIssuer = response.CardInformation.PaymentBrand;
				transactionResponse.CardDetails.PAR = response.CardInformation.AccountReference;
			}

			// Matches on the enum's name text, so a result name not listed in GetAuthStatus maps
			// to None rather than failing.
			transactionResponse.AuthorizationStatus = ResponseHandler.GetAuthStatus(response.AuthResult.ToString());
			// Only the exact DECLINED result skips the amounts. REFUND_DECLINED and VOID_DECLINED
			// still copy them, and any missing amount part becomes 0.
			if (response.AuthResult != FenleZo.AuthorizationResult.DECLINED)
			{
				transactionResponse.AmountBreakdown.TotalAmount = response.Amounts.Total != null ? response.Amounts.Total.ToDecimal() : 0;
				transactionResponse.AmountBreakdown.TaxAmount = response.Amounts.Tax != null ? response.Amounts.Tax.ToDecimal() : 0;
				transactionResponse.AmountBreakdown.CashbackAmount = response.Amounts.Cashback != null ? response.Amounts.Cashback.ToDecimal() : 0;
				transactionResponse.AmountBreakdown.TipAmount = response.Amounts.Gratuity != null ? response.Amounts.Gratuity.ToDecimal() : 0;
				// A null currency is passed to the currency service as an empty string rather than
				// null.
				transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.Currency ?? string.Empty);
			}

			transactionResponse.EftMessage = message;
			transactionResponse.VerificationMethod = GetVerificationMethod(response.AuthorizationMethod);
			transactionResponse.TenderType = GetTenderType(response.AccountType);
			if (response.Receipts != null)
			{
				// Rebuilt receipts need CardInformation, because ParseFormattedReceipt reads its
				// EMV tags, brand and card number. Without it, or when format is false, the SDK's
				// own text is used.
				if (format && response.CardInformation != null)
				{
					// Each receipt is built only when the SDK returned that type. The value 40 is
					// the column width given to ReceiptService.AlignLine.
					if (response.Receipts.ContainsKey(FenleZo.ReceiptType.MERCHANT))
						transactionResponse.MerchantReceipt =
							ParseFormattedReceipt(response, 40, FenleZo.ReceiptType.MERCHANT, pluginLogger);
					if (response.Receipts.ContainsKey(FenleZo.ReceiptType.CUSTOMER))
						transactionResponse.CustomerReceipt =
							ParseFormattedReceipt(response, 40, FenleZo.ReceiptType.CUSTOMER, pluginLogger);
				}
				else
				{
					if (response.Receipts.ContainsKey(FenleZo.ReceiptType.MERCHANT))
						transactionResponse.MerchantReceipt =
							ParseReceipt(response.Receipts[FenleZo.ReceiptType.MERCHANT], pluginLogger);
					if (response.Receipts.ContainsKey(FenleZo.ReceiptType.CUSTOMER))
						transactionResponse.CustomerReceipt =
							ParseReceipt(response.Receipts[FenleZo.ReceiptType.CUSTOMER], pluginLogger);
				}

			}

			transactionResponse.TransactionType = GetTransType(response.TransactionType);
			return transactionResponse;
		}

		/// <summary>
		/// Only the three EBT account types are mapped: food stamp gives EBT and the two cash
		/// variants give Debit. Any other account type, or null, gives Unknown.
		/// </summary>
		static TenderType GetTenderType(FenleZo.AccountType? accountType)
		{
			switch (accountType)
			{
				case FenleZo.AccountType.EBT_FOOD_STAMP:
					return TenderType.EBT;
				case FenleZo.AccountType.EBT_CASH:
				case FenleZo.AccountType.EBT_FOOD_STAMP_CASH:
					return TenderType.Debit;
				default:
					return TenderType.Unknown;
			}
		}

		/// <summary>
		/// Runs the normal mapping first, then overwrites card number, expiry and issuer with the
		/// void request's values, even when the SDK returned card information. lsRequest must not
		/// be null, since its CardDetails are read.
		/// </summary>
		public static TransactionResponse ProcessVoidTransactionResponse(PluginLogger pluginLogger, FenleZo.Payment response, Boolean format, VoidRequest lsRequest, 
			int status, String message)
		{
			var transactionResponse = ProcessTransactionResponse(pluginLogger, response, format, lsRequest, status, message);
			transactionResponse.CardDetails.CardNumber = lsRequest.CardDetails.CardNumber;
			transactionResponse.CardDetails.CardExpiryDate = lsRequest.CardDetails.CardExpiryDate;
			transactionResponse.CardDetails.CardIssuer = lsRequest.CardDetails.CardIssuer;

			return transactionResponse;
		}

		/// <summary>
		/// The event's contents are not read. Every call returns a WaitingForInput response holding
		/// one Boolean signature verification entry.
		/// </summary>
		public static TransactionResponse ProcessVerificationResponse(PluginLogger pluginLogger, FenleZo.UserInputEvent response, BaseRequest lsRequest)
		{
			var transactionResponse = new TransactionResponse(lsRequest);

			transactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
			transactionResponse.VerificationInfo = new List<Verification>() { new Verification()
			{
				DataType = DataType.Bool,
				VerificationType = VerificationType.Signature,
				DisplayText = "Signature required",
			}};

			return transactionResponse;
		}

		/// <summary>
		/// Receipts here are always parsed from plain text, whatever the caller's format flag. They
		/// are attached before the switch, so every branch keeps them.
		/// </summary>
		static private TransactionResponse NotSuccessful(int status, BaseRequest lsRequest, FenleZo.Payment response, String message, PluginLogger pluginLogger)
		{
			var transactionResponse = lsRequest == null ? new TransactionResponse() : new TransactionResponse(lsRequest);

			if (response.Receipts != null)
			{
				if (response.Receipts.ContainsKey(FenleZo.ReceiptType.MERCHANT))
					transactionResponse.MerchantReceipt = ParseReceipt(response.Receipts[FenleZo.ReceiptType.MERCHANT], pluginLogger);
				if (response.Receipts.ContainsKey(FenleZo.ReceiptType.CUSTOMER))
					transactionResponse.CustomerReceipt = ParseReceipt(response.Receipts[FenleZo.ReceiptType.CUSTOMER], pluginLogger);
			}
			transactionResponse.EftMessage = message;

			// An int that matches no StatusCode member still casts and falls to the default
			// branch.
			switch ((StatusCode)status)
			{

				// A lost connection is reported as Success with a Cancelled authorization, and no
				// IDs or amounts are set.
				case StatusCode.DeviceConnectionLost:
					transactionResponse.ResultCode = ResultCode.Success;
					transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
					transactionResponse.TransactionType = GetTransType(response.TransactionType);
					return transactionResponse;
				// NotAllowed reports Success but sets no authorization status, so that field keeps
				// whatever the new response starts with.
				case StatusCode.NotAllowed:
					transactionResponse.ResultCode = ResultCode.Success;
					transactionResponse.TransactionType = GetTransType(response.TransactionType);
					return transactionResponse;

				// Cancelled and Aborted differ only in authorization status. Both keep the payment
				// ID, verification method and currency.
				case StatusCode.Cancelled:
					// User cancelled
					transactionResponse.ResultCode = ResultCode.Error;
					transactionResponse.AuthorizationStatus = AuthorizationStatus.UserRejected;
					transactionResponse.Ids.EFTTransactionId = response.PaymentId;
					transactionResponse.VerificationMethod = GetVerificationMethod(response.AuthorizationMethod);
					transactionResponse.TransactionType = GetTransType(response.TransactionType);
					transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.Currency ?? string.Empty);

					return transactionResponse;
				case StatusCode.Aborted:
					// Device cancelled
					transactionResponse.ResultCode = ResultCode.Error;
					transactionResponse.AuthorizationStatus = AuthorizationStatus.TerminalOffline;
					transactionResponse.Ids.EFTTransactionId = response.PaymentId;
					transactionResponse.VerificationMethod = GetVerificationMethod(response.AuthorizationMethod);
					transactionResponse.TransactionType = GetTransType(response.TransactionType);
					transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.Currency ?? string.Empty);

					return transactionResponse;

				// Reported as needing further information with a Pending status. The currency is kept but the payment
				// ID is not.
				case StatusCode.ContactAcquirer: //SAF
					transactionResponse.ResultCode = ResultCode.FurtherInformationNeeded;
					transactionResponse.AuthorizationStatus = AuthorizationStatus.Pending;
					transactionResponse.TransactionType = GetTransType(response.TransactionType);
					transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(response.Currency ?? string.Empty);
					return transactionResponse;

				// Every other status code, including connection and configuration errors, ends up
				// here as Success with a Declined authorization.
				default:
					// Miscellaneous errors
					transactionResponse.ResultCode = ResultCode.Success;
					transactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
					transactionResponse.TransactionType = GetTransType(response.TransactionType);
					return transactionResponse;
			}
		}

		/// <summary>
		/// The two kinds of cancel are kept apart. USER_CANCELLED gives UserRejected, while device
		/// and external cancels give TerminalOffline, matching how NotSuccessful treats the
		/// Cancelled and Aborted status codes.
		/// </summary>
		static AuthorizationStatus GetAuthStatus(string result)
		{
			switch (result)
			{
				case "DECLINED":
				case "REFUND_DECLINED":
				case "VOID_DECLINED":
					return AuthorizationStatus.Declined;
				case "AUTHORIZED":
				case "REFUNDED":
				case "VOIDED":
				case "CASH_VERIFIED":
				case "AUTHORIZED_EXTERNALLY":
					return AuthorizationStatus.Approved;
				case "USER_CANCELLED":
					return AuthorizationStatus.UserRejected;
				case "DEVICE_CANCELLED":
				case "CANCELED_EXTERNALLY":
					return AuthorizationStatus.TerminalOffline;
				default:
					return AuthorizationStatus.None;
			}
		}

		/// <summary>
		/// All card-type and payment variants, including direct refund, are reported as Purchase. A
		/// null type gives Unknown.
		/// </summary>
		static TransactionType GetTransType(FenleZo.TransactionType? transType)
		{
			switch (transType)
			{
				case FenleZo.TransactionType.PAYMENT:
				case FenleZo.TransactionType.PAYMENT_CASH_VERIFY:
				case FenleZo.TransactionType.PAYMENT_DIRECT_REFUND:
				case FenleZo.TransactionType.CREDIT_CARD:
				case FenleZo.TransactionType.DEBIT_CARD:
				case FenleZo.TransactionType.SVC_CARD:
				case FenleZo.TransactionType.EBT_CARD:
				case FenleZo.TransactionType.EBT_FOODSTAMP_CARD:
				case FenleZo.TransactionType.EBT_CASH_BENEFIT_CARD:
				case FenleZo.TransactionType.LOYALTY_CARD:
				case FenleZo.TransactionType.GIFT_CARD:
					return TransactionType.Purchase;
				case FenleZo.TransactionType.VOID:
					return TransactionType.Void;
				case FenleZo.TransactionType.PAYMENT_REFUND:
				case FenleZo.TransactionType.RETURN:
					return TransactionType.Refund;
				// Balance inquiries and ID checks both become Verification, and TOKENIZE is the
				// only type that maps to CreateToken.
				case FenleZo.TransactionType.IXDARA_FIN_INQUIRY:
				case FenleZo.TransactionType.ID_VERIFY:
					return TransactionType.Verification;
				case FenleZo.TransactionType.TOKENIZE:
					return TransactionType.CreateToken;
				default:
					return TransactionType.Unknown;
			}
		}

		/// <summary>
		/// PIN_SIGNATURE and ID are not listed, so they map to Unknown here. VerificationText
		/// gives them their own wording.
		/// </summary>
		static EFTVerificationMethod GetVerificationMethod(FenleZo.AuthorizationMethod? authMethod)
		{
			switch (authMethod)
			{
				case FenleZo.AuthorizationMethod.PIN:
					return EFTVerificationMethod.OnlinePIN;
				case FenleZo.AuthorizationMethod.SIGNATURE:
					return EFTVerificationMethod.Signature;
				case FenleZo.AuthorizationMethod.NONE:
					return EFTVerificationMethod.None;
				default:
					return EFTVerificationMethod.Unknown;
			}
		}

		/// <summary>
		/// Supplies the verification line of the rebuilt receipt. NONE, null and any unlisted
		/// method all print the no-verification wording.
		/// </summary>
		static string VerificationText(FenleZo.AuthorizationMethod? authmethod)
		{
			switch (authmethod)
			{
				case FenleZo.AuthorizationMethod.PIN:
					return "PIN VERIFICATION";
				case FenleZo.AuthorizationMethod.SIGNATURE:
					return "SIGNATURE VERIFICATION";
				case FenleZo.AuthorizationMethod.PIN_SIGNATURE:
					return "PIN AND SIGNATURE VERIFICATION";
				case FenleZo.AuthorizationMethod.ID:
					return "ID VERIFICATION";
				default:
					return "NO CARDHOLDER VERIFICATION";
			}
		}

		/// <summary>
		/// Supplies the right-hand text of the receipt's brand line. Contactless EMV is reported as
		/// Chip, and only the three contactless magstripe variants read Contactless.
		/// </summary>
		static string GetPresentationMethod(FenleZo.PresentationMethod? method)
		{
			switch (method)
			{
				case FenleZo.PresentationMethod.MAGSTRIPE:
					return "Mag Stripe";
				case FenleZo.PresentationMethod.ICC:
				case FenleZo.PresentationMethod.CONTACTLESS_EMV:
					return "Chip";
				case FenleZo.PresentationMethod.CONTACTLESS_MAGSTRIPE:
				case FenleZo.PresentationMethod.CONTACTLESS_MAGSTRIPE_CVM:
				case FenleZo.PresentationMethod.CONTACTLESS_MAGSTRIPE_CVN18:
					return "Contactless";
				case FenleZo.PresentationMethod.KEYED:
					return "Keyed";
				case FenleZo.PresentationMethod.MANUAL:
					return "Manual";
				case FenleZo.PresentationMethod.RFID:
					return "RFID";
				case FenleZo.PresentationMethod.SCANNED:
					return "Scanned";
				case FenleZo.PresentationMethod.FILE:
					return "File";
				case FenleZo.PresentationMethod.VAS:
					return "VAS";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Removes the smallest run of leading spaces shared by the non-empty lines and drops empty
		/// lines. For example, "  A\n    B\n\n" gives indentation 2 and the lines "A" and "  B".
		/// </summary>
		public static Receipt ParseReceipt(FenleZo.Receipt receipt, PluginLogger pluginLogger)
		{
			var lsReceipt = new Receipt();

			if (!String.IsNullOrEmpty(receipt.AsPlainText))
			{
				int indentation = ResponseHandler.WhiteSpaceCount(receipt);
				foreach (var line in receipt.AsPlainText.Split('\n'))
				{
					if (!string.IsNullOrEmpty(line))
					{
						// Math.Min keeps Substring in range for an all-space line shorter than the
						// indentation. With indentation 4, a line of two spaces becomes an empty
						// string instead of throwing.
						lsReceipt.Lines.Add(new ReceiptLine { Line = line.Substring(Math.Min(indentation, line.Length)) });
					}
				}
			}

			// The raw text is logged at DEBUG even when it is empty.
			pluginLogger.Log(LoggingLevel.DEBUG, receipt.AsPlainText);

			return lsReceipt;
		}

		/// <summary>
		/// Returns the fewest leading spaces on any non-empty line, starting from Int32.MaxValue.
		/// For example, lines with 4 and then 2 leading spaces set it to 4 and then to 2.
		/// </summary>
		private static int WhiteSpaceCount(FenleZo.Receipt receipt)
		{
			int indentation = Int32.MaxValue;
			foreach (var line in receipt.AsPlainText.Split('\n'))
			{
				if (!String.IsNullOrEmpty(line))
				{
					int curLineSpaces = 0;
					for (int i = 0; i < line.Length; i++)
					{
						// Counting stops once the current minimum is reached, since a line cannot
						// lower it further. Reaching the minimum or a non-space character records
						// the count and moves to the next line.
						if (line[i] == ' ' && curLineSpaces < indentation)
						{
							curLineSpaces++;
						}
						else
						{
							indentation = curLineSpaces;
							break;
						}
					}

				}

			}

			// Stays Int32.MaxValue when every non-empty line is spaces shorter than the running
			// minimum. ParseReceipt then turns each such line into an empty string.
			return indentation;
		}

		/// <summary>
		/// Builds the lines in a fixed order: copy heading, brand and card number, transaction
		/// type, brand and presentation, total, result, verification, MID, TID, optional date and
		/// time, auth code, reference and optional AID. CardInformation and its EmvTags must be
		/// non-null.
		/// </summary>
		public static Receipt ParseFormattedReceipt(FenleZo.Payment response, int width, FenleZo.ReceiptType type, PluginLogger pluginLogger)
		{
			var lsReceipt = new Receipt();
			var tags = response.CardInformation.EmvTags;

			// A receipt type other than CUSTOMER or MERCHANT still adds the heading line, but
			// leaves it empty.
			var receiptType = ""; 
			if (type == FenleZo.ReceiptType.CUSTOMER) receiptType = "CARDHOLDER COPY";
			if (type == FenleZo.ReceiptType.MERCHANT) receiptType = "MERCHANT COPY";

			lsReceipt.Lines.Add(new ReceiptLine { Line = receiptType });
			// When the brand is null, the account type's enum name is used as the left-hand text.
			lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine((response.CardInformation.PaymentBrand ?? response.AccountType.ToString()), response.CardInformation.CardPan ?? string.Empty, width) });
			lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Transaction Type:", response.TransactionType.ToString() ?? string.Empty, width) });
			lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(response.CardInformation.PaymentBrand ?? string.Empty, GetPresentationMethod(response.CardInformation.PresentationMethod), width) });
			// A missing amount prints as empty; the amount and currency share the right-hand
			// column.
			lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Total Amount: ", (response.Amounts?.Total?.ToString() ?? string.Empty) + " " +  CurrencyCodeService.Instance.GetCurrencyCode(response.Currency ?? string.Empty), width) });
			lsReceipt.Lines.Add(new ReceiptLine { Line = response.AuthResult.ToString() ?? string.Empty });
			lsReceipt.Lines.Add(new ReceiptLine { Line = VerificationText(response.AuthorizationMethod) });
			lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("MID: ", response.MerchantId ?? string.Empty, width) });
			lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TID: ", response.TerminalId ?? string.Empty, width) });
			// The Date, Time and AID rows appear only when their tag key is present, so a receipt
			// has 11 to 14 lines.
			if (tags.ContainsKey("9A"))
			{
				lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Date: ", tags["9A"], width) });
			}
			if (tags.ContainsKey("9F21"))
			{
				lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Time: ", tags["9F21"], width) });
			}
			lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Auth Code: ", response.AuthCode ?? string.Empty, width) });
			lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("REF: ", response.RetrievalReferenceNumber ?? string.Empty, width) });
			if (tags.ContainsKey("9F06"))
			{
				lsReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("AID: ", tags["9F06"], width) });
			}
			// The whole rebuilt text is logged at DEBUG before the receipt is returned.
			pluginLogger.Log(LoggingLevel.DEBUG, lsReceipt.GetReceiptText());
			return lsReceipt;
		}
	}
}

/*
 * Turns a payment terminal's comma-separated replies into the host's objects: transaction results,
 * receipts, reports, login and status checks, and prompts that pause a transaction for operator
 * input. Each reply is read as positional fields, either by direct array indexing or through
 * GetResultValue, which yields an empty string for a missing field. ProcessTransactionResponse
 * calls CheckResponseForError before it maps any field, so error codes surface as exceptions
 * rather than as partly filled responses. Receipts built by ProcessReceipt are later passed into
 * ProcessTransactionResponse, which keeps a Mandatory flag that the signature block already set.
 * The Create methods share one shape: a WaitingForInput response with a single Verification entry,
 * logged at INFO.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.UK.Standard.Communication;
using static MelveDex.Plugin.Ixdara.UK.Standard.Communication.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MelveDex.Plugin.Ixdara.UK.Standard
{
    /// <summary>
    /// Every member is static, so no state is kept between calls. The only value this class writes
    /// to the key-value store is the voice referral text.
    /// </summary>
    internal class ResponseHandler
    {
        /// <summary>
        /// Builds a TransactionResponse from a positional reply. The reply must have at least 18
        /// fields, because indexes 0 to 17 are read without a length check and fewer throws
        /// IndexOutOfRangeException. Field map: 0 is the result code, 2 the total, 3 cashback, 4
        /// tip, 5 card number, 6 expiry, 9 the local timestamp, 12 the issuer and 17 the terminal
        /// message. When a request is passed, the response is created from it.
        /// </summary>
        public static TransactionResponse ProcessTransactionResponse(string response, string transactionId, Receipt merchantReceipt, Receipt customerReceipt, KeyValueStoreService keyValueStoreService, PluginLogger pluginLogger, BaseRequest request = null)
        {
            var transactionResponse = request == null ? new TransactionResponse() : new TransactionResponse(request);

            // Split once here for direct indexing; CheckResponseForError splits the same string
            // again on its own.
            var arrayResponse = response.Split(',');

            // This must come before GetAuthStatus. Error codes throw here, so the mapping below
            // only sees codes that passed; a Canceled reply passes and is reported through
            // AuthorizationStatus as Cancelled.
            CheckResponseForError(response, pluginLogger);

            // ResultCode is Success for every reply that gets past the check, whether approved,
            // declined or cancelled; the terminal's outcome is carried in AuthorizationStatus.
            transactionResponse.ResultCode = ResultCode.Success;
            transactionResponse.AuthorizationStatus = GetAuthStatus(arrayResponse[0]);
            transactionResponse.Ids.TransactionId = transactionId;
            transactionResponse.Ids.EFTTransactionId = transactionId;
            // The transaction type is not in the reply; it is read from the key-value store
            // through StoreService.
            transactionResponse.TransactionType = new Communication.StoreService(keyValueStoreService).GetTransactionType();
            transactionResponse.AmountBreakdown.TotalAmount = AmountService.ParseAmount(arrayResponse[2]);
            transactionResponse.AmountBreakdown.CashbackAmount = AmountService.ParseAmount(arrayResponse[3]);
            transactionResponse.AmountBreakdown.TipAmount = AmountService.ParseAmount(arrayResponse[4]);
            transactionResponse.CardDetails.CardExpiryDate = arrayResponse[6];
            transactionResponse.CardDetails.CardNumber = arrayResponse[5];
            transactionResponse.CardDetails.CardIssuer = arrayResponse[12];
            // Converted from the terminal's local time to a UTC string; an empty field yields an
            // empty string.
            transactionResponse.Ids.TransactionDateTime = GetUTCTime(arrayResponse[9]);
            transactionResponse.EftMessage = arrayResponse[17];
            // Fields 18 and 19 come only in longer replies. Field 19 is read only when the reply
            // has at least 20 fields.
            if (arrayResponse.Length > 18)
            {
                transactionResponse.VerificationMethod = GetVerificationMethod(arrayResponse[18]);

                if (arrayResponse.Length > 19 && !String.IsNullOrEmpty(arrayResponse[19]))
                {
                    transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(arrayResponse[19]);
                }
            }

            // Index 37 is read only when the reply has at least 38 fields; otherwise AdditionalId
            // keeps its default.
            if (arrayResponse.Length > 37)
            {
                transactionResponse.Ids.AdditionalId = arrayResponse[37];
            }

            // Receipts are attached last so that the mandatory-print checks see the fully filled
            // response. A Mandatory flag that is already true, as ProcessReceipt sets for
            // signature receipts, is kept; only a false flag is recomputed by ReceiptService.
            if (customerReceipt != null)
            {
                transactionResponse.CustomerReceipt = customerReceipt;
                transactionResponse.CustomerReceipt.Mandatory = !transactionResponse.CustomerReceipt.Mandatory ? ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(transactionResponse) : transactionResponse.CustomerReceipt.Mandatory;
            }
            
            // The merchant copy follows the same rule, using the merchant-specific check.
            if (merchantReceipt != null)
            {
                transactionResponse.MerchantReceipt = merchantReceipt;
                transactionResponse.MerchantReceipt.Mandatory = !transactionResponse.MerchantReceipt.Mandatory ? ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(transactionResponse) : transactionResponse.MerchantReceipt.Mandatory;
            }

            return transactionResponse;
        }

        /// <summary>
        /// Builds a report receipt from an XML document carried behind an XML= prefix. The
        /// document's ReportData text is a ';'-separated list of lines, and each line is
        /// left-aligned to receiptWidth. Any failure is logged, and the receipt is returned holding
        /// whatever lines were added before the error, possibly none.
        /// </summary>
        public static ReportResponse ProcessReportResponse(ReceiptType type, string response, int receiptWidth, PluginLogger pluginLogger)
        {
            var transactionReport = new Receipt(type);


            try
            {
                // Field 4 carries the XML. A reply with fewer than five fields gives an empty
                // string here, which fails to deserialize and lands in the catch.
                var xmlReportData = GetResultValue(response, 4);

                var serializer = new XmlSerializer(typeof(UKReportData));
                UKReportData report;
                // Strips the prefix and rewrites a version 1.1 declaration to 1.0, the version the
                // .NET XML reader accepts. Only the exact text <?xml version="1.1" is matched; any
                // other declaration passes unchanged.
                using (TextReader reader = new StringReader(xmlReportData.Replace("XML=", "").Replace("<?xml version=\"1.1\"", "<?xml version = \"1.0\"")))
                {
                    report = (UKReportData)serializer.Deserialize(reader);
                }

                // Each ';'-separated piece becomes one line. An empty piece, such as the one after
                // a trailing ';', still adds a blank line.
                foreach (var line in report.ReportData.Split(';'))
                {
                    transactionReport.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(line, "", "", receiptWidth) });
                }
            }
            catch (Exception exception)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Error while parsing receipt: " + exception.Message);
            }

            // Logged at TRACE even after a failure, so a partial or empty report still shows in
            // the trace.
            pluginLogger.Log(LoggingLevel.TRACE, "\n" + transactionReport.GetReceiptText());

            return new ReportResponse { Receipt = transactionReport };
        }

        /// <summary>
        /// Maps the reply's leading result code to an authorization status. Casting an int to the
        /// enum never fails, so a number with no named member falls to the default branch and reads
        /// as TerminalOffline, as CommunicationsFailure does. Success and Authorised both mean
        /// Approved, and Declined and RejectedOrReversed both mean Declined. When called from
        /// ProcessTransactionResponse, parsing cannot fail here, because CheckResponseForError has
        /// already parsed the same field.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(string result)
        {
            var authCode = (ResponseCodes)int.Parse(result);

            switch (authCode)
            {
                case ResponseCodes.Success:
                    return AuthorizationStatus.Approved;
                case ResponseCodes.Referred:
                    return AuthorizationStatus.WaitingForInput; // Authorization code needs to be manually entered
                case ResponseCodes.Declined:
                    return AuthorizationStatus.Declined;
                case ResponseCodes.Canceled:
                    return AuthorizationStatus.Cancelled;
                case ResponseCodes.Authorised:
                    return AuthorizationStatus.Approved;
                case ResponseCodes.RejectedOrReversed:
                    return AuthorizationStatus.Declined;
                case ResponseCodes.CommunicationsFailure:
                    return AuthorizationStatus.TerminalOffline;
                default:
                    return AuthorizationStatus.TerminalOffline;
            }
        }
         
        /// <summary>
        /// Reads a yyyyMMddHHmmss stamp as local machine time and returns it in UTC, formatted by
        /// DateTime.ToString, so the text depends on the current culture. For example, 14:30:00
        /// local time in a zone one hour ahead of UTC comes back as 13:30:00. A value of the wrong
        /// length or with non-digits throws FormatException.
        /// </summary>
        private static string GetUTCTime(string datetime)
        {
            if (datetime != String.Empty)
            {
                DateTime parsedDateTime = DateTime.ParseExact(datetime, "yyyyMMddHHmmss", null);
                DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(parsedDateTime, TimeZoneInfo.Local);
                return utcTime.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Lowers the capture-method text before matching, so the comparison ignores case. Only the
        /// five listed phrases map to a method; anything else, including an empty field, gives
        /// Unknown.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(string captureMethod)
        {
            switch (captureMethod.ToLower())
            {
                case "contactless":
                    return EFTVerificationMethod.CTL;
                case "icc pin only":
                    return EFTVerificationMethod.OnlinePIN;
                case "icc pin and signature":
                    return EFTVerificationMethod.OnlinePINAndSignature;
                case "icc fallback to signature":
                    return EFTVerificationMethod.Signature;
                case "keyed customer present":
                    return EFTVerificationMethod.CNP;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Throws for the listed failure codes and for any other negative code. Zero, unlisted
        /// positive codes and Canceled return without effect. Each throwing branch logs first, then
        /// raises an EFTException with a mapped error code; for example, both CardWaitTimeout and
        /// Timeout map to Timeout. Field 0 must be an integer, so an empty or non-numeric reply
        /// throws FormatException from int.Parse before any mapping.
        /// </summary>
        public static void CheckResponseForError(string response, PluginLogger pluginLogger)
        {
            var resultCode = (ResponseCodes)int.Parse(response.Split(',')[0]);

            switch (resultCode)
            {
                case ResponseCodes.UnspecifiedError:
                    pluginLogger.Log(LoggingLevel.ERROR, "Unspecified error. Check system log for indication of error");
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Unspecified error. Check system log for indication of error");
                case ResponseCodes.Unspecified:
                    pluginLogger.Log(LoggingLevel.ERROR, "Unspecified error. Contact Ixdara");
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Unspecified error. Contact Ixdara");
                case ResponseCodes.CardWaitTimeout:
                    pluginLogger.Log(LoggingLevel.ERROR, "Card wait timeout");
                    throw new EFTException(EFTException.EFTErrorCode.Timeout, "Transaction timed out while waiting");
                case ResponseCodes.TransactionStoreUnavailable:
                    pluginLogger.Log(LoggingLevel.ERROR, "Transaction store unavailable");
                    throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
                case ResponseCodes.Timeout:
                    pluginLogger.Log(LoggingLevel.ERROR, "Transaction timed out, check if transaction went through");
                    throw new EFTException(EFTException.EFTErrorCode.Timeout, "Transaction timed out while waiting, check if transaction went through");
                case ResponseCodes.ServiceNotAllowed:
                    pluginLogger.Log(LoggingLevel.ERROR, "Service not allowed");
                    throw new EFTException(EFTException.EFTErrorCode.HostConnection, "Method unavailable at the moment");
                // Returns before the sign check below, so a cancel never throws here, whatever its
                // numeric value.
                case ResponseCodes.Canceled:
                    return;
            }

            // Any remaining negative code is unexpected. The log shows its number and its enum
            // name, or the number twice when the enum has no member for it.
            if ((int)resultCode < 0)
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"Error: {((int)resultCode).ToString("d")} {resultCode}");
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "Unexpected result received");
            }
        }

        /// <summary>
        /// Only InvalidConfiguration counts as an error here, and it is reported as a connection
        /// failure; every other status code returns without effect.
        /// </summary>
        public static void CheckStatusForError(StatusCodes statusCode, PluginLogger pluginLogger)
        {
            switch (statusCode)
            {
                case StatusCodes.InvalidConfiguration:
                    pluginLogger.Log(LoggingLevel.ERROR, "Invalid configuration");
                    throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }
        }

        /// <summary>
        /// Accepts a login reply only when field 0 parses to zero. Any other number is logged with
        /// its enum name and value and raised as a PairingError. An empty reply reads field 0 as an
        /// empty string, which int.Parse rejects, so the call ends as CouldNotParseData with the
        /// original exception inside.
        /// </summary>
        public static void ProcessLoginResponse(string response, PluginLogger pluginLogger)
        {
            try
            {
                var resultCode = (ResponseCodes)int.Parse(GetResultValue(response, 0));

                if ((int)resultCode != 0)
                {
                    pluginLogger.Log(LoggingLevel.ERROR, "Pairing error: " + resultCode.ToString() + " (" + resultCode.ToString("d") + ")");
                    throw new EAException(EAException.EAErrorCode.PairingError, "Could not pair with the terminal");
                }
            }
            catch (EngineException)
            {
                // Must stay ahead of the general handler: EngineException instances are rethrown
                // untouched instead of being wrapped as parse errors.
                throw;
            }
            catch (Exception e)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Could not parse login response");
                throw new EAException(EAException.EAErrorCode.CouldNotParseData, "Could not parse the response from the terminal", e);
            }
        }

        /// <summary>
        /// Renders one copy of a transaction receipt from the XML in field 4 and returns the
        /// terminal's reference through transactionId. transactionId is set to an empty string
        /// first, so it has a value even when parsing fails before Reference is read. Any
        /// exception, such as a missing ReceiptType element reaching ToLower as null, is logged,
        /// and the receipt is returned with the lines added up to that point.
        /// </summary>
        public static Receipt ProcessReceipt(ReceiptType type, string response, int receiptWidth, out string transactionId, PluginLogger pluginLogger)
        {
            var transactionReceipt = new Receipt(type);
            transactionId = "";

            try
            {
                var xmlReceiptData = GetResultValue(response, 4);

                var serializer = new XmlSerializer(typeof(UKReceiptData));
                UKReceiptData receiptData;
                using (TextReader reader = new StringReader(xmlReceiptData.Replace("XML=", "")))
                {
                    receiptData = (UKReceiptData)serializer.Deserialize(reader);
                }
                transactionId = receiptData.Reference;

                // Compared with the exact text "true", so other casings do not add the DUPLICATE
                // line; the same holds for AccountOnFile below.
                if (receiptData.Duplicate == "true")
                {
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "DUPLICATE", "", receiptWidth) });
                }

                // The copy label comes from the enum name in upper case; for example, Merchant
                // gives *** MERCHANT COPY ***.
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "*** " + type.ToString().ToUpper() + " COPY ***", "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(receiptData.Header, "", "", receiptWidth) });
                // The separator is a run of dashes exactly receiptWidth long, placed in the middle
                // column.
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", String.Concat(Enumerable.Repeat("-", receiptWidth)), "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(receiptData.CardScheme, "", "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(receiptData.PAN, "", "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Expiry:", "", receiptData.AppExp, receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(receiptData.TxnType, "", "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine(receiptData.CaptureMethod, "", "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receiptData.CreditDebitMessage, "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Amount:", "", receiptData.CurrencyAbbreviation + receiptData.Amount, receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TOTAL:", "", receiptData.CurrencyAbbreviation + receiptData.Total, receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "", "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receiptData.CVM, "", receiptWidth) });

                // Matches the terminal's receipt type without regard to case. Setting Mandatory
                // here makes ProcessTransactionResponse keep the flag instead of asking
                // ReceiptService.
                if (receiptData.ReceiptType.ToLower().Contains("signature"))
                {
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "", "", receiptWidth) });
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("X", "", "", receiptWidth) });
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", String.Concat(Enumerable.Repeat("_", receiptWidth)), "", receiptWidth) });
                    transactionReceipt.Mandatory = true;
                }
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receiptData.KeepText1, "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receiptData.KeepText2, "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("PTID:", "", receiptData.PTID, receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("MID:", "", receiptData.MID, receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("TID:", "", receiptData.TID, receiptWidth) });

                // Date and time are printed only when the stamp splits on single spaces into
                // exactly two parts; any other shape drops both lines.
                if (!String.IsNullOrEmpty(receiptData.TxnDateTime))
                {
                    string[] tokens = receiptData.TxnDateTime.Split(' ');
                    if (tokens.Length == 2)
                    {
                        transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Date:", "", tokens[0], receiptWidth) });
                        transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Time", "", tokens[1], receiptWidth) });
                    }
                }
                // The EFTSN line is printed on the merchant copy only.
                if (type == ReceiptType.Merchant)
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("EFTSN:", "", receiptData.EFTSN, receiptWidth) });

                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", String.Concat(Enumerable.Repeat("-", receiptWidth)), "", receiptWidth) });

                // The token registration block is shown only when AccountOnFile is "true", and it
                // ends with its own separator.
                if (receiptData.AccountOnFile == "true")
                {
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Account On File", "", "", receiptWidth) });
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Registration Details", "", "", receiptWidth) });
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Result:", "", receiptData.TokenRegistrationResult, receiptWidth) });
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Token ID:", "", receiptData.TokenID, receiptWidth) });
                    transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", String.Concat(Enumerable.Repeat("-", receiptWidth)), "", receiptWidth) });
                }

                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Authcode", "", receiptData.AuthCode, receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("Ref:", "", receiptData.Reference, receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("AID", "", receiptData.AID, receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("App Seq:", "", receiptData.AppSeq, receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", String.Concat(Enumerable.Repeat("-", receiptWidth)), "", receiptWidth) });

                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", "", "", receiptWidth) });
                transactionReceipt.Lines.Add(new ReceiptLine { Line = ReceiptService.AlignLine("", receiptData.Footer, "", receiptWidth) });
            }
            catch (Exception exception)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Error while parsing receipt: " + exception.Message);
            }

            // Logged at TRACE whether or not parsing succeeded.
            pluginLogger.Log(LoggingLevel.TRACE, "\n" + transactionReceipt.GetReceiptText());

            return transactionReceipt;
        }

        // helpers

        public static string GetResultValue(string data, int index)
        {
            // Returns the comma-separated field at index, or an empty string when the reply is
            // shorter. For example, on the reply "0,1", index 1 gives "1" and index 4 gives "".
            var results = data.Split(',');
            if (index < results.Length)
            {
                return results[index];
            }

            return String.Empty;
        }

        /// <summary>
        /// True only when field 1 is exactly "1"; a missing field reads as empty and gives false.
        /// </summary>
        public static bool IsLastMessage(string response)
        {
            if (GetResultValue(response, 1) == "1")
                return true;
            return false;
        }

        /// <summary>
        /// Field 2 holds the numeric status code, and field 3 holds a ';'-separated status text
        /// whose first segment becomes progressMessage. A missing or non-numeric field 2 throws
        /// FormatException. Any integer casts to StatusCodes, so an unknown code comes back as an
        /// unnamed value, which CheckStatusForError lets pass.
        /// </summary>
        public static StatusCodes ParseStatusCode(string statusMessage, out string progressMessage)
        {
            var statusInfo = GetResultValue(statusMessage, 3);
            progressMessage = statusInfo.Split(';')[0];

            var statusCode = int.Parse(GetResultValue(statusMessage, 2));

            return (StatusCodes)statusCode;
        }

        /// <summary>
        /// Pauses the transaction so the operator can confirm the signature, and carries the
        /// merchant receipt with it. Only ResultCode, the receipt, the status and one Bool
        /// verification are set.
        /// </summary>
        public static TransactionResponse CreateSignatureVerificationResponse(Receipt merchantReceipt, PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse
            {
                ResultCode = ResultCode.SignatureVerificationNeeded,
                MerchantReceipt = merchantReceipt,
                AuthorizationStatus = AuthorizationStatus.WaitingForInput,
                VerificationInfo = new List<Verification>
                {
                    new Verification{ DataType = DataType.Bool, DisplayText = "Please verify signature", VerificationType = VerificationType.Signature }
                },
            };

            pluginLogger.Log(LoggingLevel.INFO, transactionResponse.ToString());

            return transactionResponse;
        }

        /// <summary>
        /// Same pending shape as the signature prompt, but it asks for a Decimal cashback amount
        /// instead of a yes/no answer.
        /// </summary>
        public static TransactionResponse CreateConfirmCashbackResponse(Receipt merchantReceipt, PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse
            {
                ResultCode = ResultCode.CashBackConfirmationNeeded,
                MerchantReceipt = merchantReceipt,
                AuthorizationStatus = AuthorizationStatus.WaitingForInput,
                VerificationInfo = new List<Verification>
                {
                    new Verification{ DataType = DataType.Decimal, DisplayText = "Please enter cashback amount", VerificationType = VerificationType.CashbackAmount }
                },
            };

            pluginLogger.Log(LoggingLevel.INFO, transactionResponse.ToString());

            return transactionResponse;
        }

        /// <summary>
        /// Prompts for a voice-referral auth code. A non-empty status is the terminal's referral
        /// text: its first 24 characters are dropped, and each ';' becomes a line break. An empty
        /// or null status re-prompts with the text saved by an earlier call, plus a format hint.
        /// With nothing saved, the display shows only its heading.
        /// </summary>
        public static TransactionResponse CreateVoiceVerificationResponse(string status, KeyValueStoreService keyValueStoreService, PluginLogger pluginLogger)
        {
            if (String.IsNullOrEmpty(status))
            {
                // The storage key is the enum member's name, the same key the write below uses.
                var previousVoiceReferral = keyValueStoreService.GetString(SettingType.EnableVoiceAuthentication.ToString(), "");
                var invalidAuthCodeTransactionResponse = new TransactionResponse
                {
                    ResultCode = ResultCode.VoiceAuthenticationNeeded,
                    AuthorizationStatus = AuthorizationStatus.WaitingForInput,
                    EftMessage = "Wrong auth code format, needs to be 2 to 9 alphanumeric only",
                    VerificationInfo = new List<Verification>
                    {
                        new Verification{ DataType = DataType.String, DisplayText = "Voice Referral info:\n" + previousVoiceReferral, VerificationType = VerificationType.VoiceAuthentication },
                    },
                };

                pluginLogger.Log(LoggingLevel.INFO, invalidAuthCodeTransactionResponse.ToString());

                return invalidAuthCodeTransactionResponse;
            }

            // A non-empty status shorter than 24 characters makes Remove throw
            // ArgumentOutOfRangeException.
            var voiceReferral = status.Remove(0, 24).Replace(";", "\n");
            // Stored before the response is built, so a later call with an empty status can show
            // the same text.
            keyValueStoreService.AddOrUpdateString(SettingType.EnableVoiceAuthentication.ToString(), voiceReferral);
            var transactionResponse = new TransactionResponse
            {
                ResultCode = ResultCode.VoiceAuthenticationNeeded,
                AuthorizationStatus = AuthorizationStatus.WaitingForInput,
                EftMessage = status,
                VerificationInfo = new List<Verification>
                {
                    new Verification{ DataType = DataType.String, DisplayText = "Voice Referral info:\n" + voiceReferral, VerificationType = VerificationType.VoiceAuthentication },
                },
            };

            pluginLogger.Log(LoggingLevel.INFO, transactionResponse.ToString());

            return transactionResponse;
        }

        /// <summary>
        /// Asks the operator to confirm the auth code, showing the status with its first 27
        /// characters dropped and each ';' turned into a line break. This text is not stored, and a
        /// status shorter than 27 characters throws ArgumentOutOfRangeException.
        /// </summary>
        public static TransactionResponse CreateAuthCodeVerificationResponse(string status, PluginLogger pluginLogger)
        {
            var issuerInfo = status.Remove(0, 27).Replace(";", "\n");
            var transactionResponse = new TransactionResponse
            {
                ResultCode = ResultCode.FurtherInformationNeeded,
                AuthorizationStatus = AuthorizationStatus.WaitingForInput,
                EftMessage = status,
                VerificationInfo = new List<Verification>
                {
                    new Verification{ DataType = DataType.Bool, DisplayText = "Please confirm that AuthCode is correct:\n" + issuerInfo, VerificationType = VerificationType.AuthCode },
                },
            };

            pluginLogger.Log(LoggingLevel.INFO, transactionResponse.ToString());

            return transactionResponse;
        }

        /// <summary>
        /// Yes/no prompt on whether to print the customer receipt; the response carries no receipt
        /// itself.
        /// </summary>
        public static TransactionResponse CreateVerifyReceiptResponse(PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse
            {
                ResultCode = ResultCode.FurtherInformationNeeded,
                AuthorizationStatus = AuthorizationStatus.WaitingForInput,
                VerificationInfo = new List<Verification>
                {
                    new Verification{ DataType = DataType.Bool, DisplayText = "Print customer receipt?", VerificationType = VerificationType.PrintReceipt }
                },
            };

            pluginLogger.Log(LoggingLevel.INFO, transactionResponse.ToString());

            return transactionResponse;
        }

        /// <summary>
        /// Yes/no prompt asking the operator to load a new paper roll; like the receipt prompt, it
        /// sets no receipts or ids.
        /// </summary>
        public static TransactionResponse CreateVerifyPrinterRefillResponse(PluginLogger pluginLogger)
        {
            var transactionResponse = new TransactionResponse
            {
                ResultCode = ResultCode.FurtherInformationNeeded,
                AuthorizationStatus = AuthorizationStatus.WaitingForInput,
                VerificationInfo = new List<Verification>
                {
                    new Verification{ DataType = DataType.Bool, DisplayText = "Out of Paper, please insert a new roll", VerificationType = VerificationType.OutOfPaper }
                },
            };

            pluginLogger.Log(LoggingLevel.INFO, transactionResponse.ToString());

            return transactionResponse;
        }

        /// <summary>
        /// True only for an EAException whose code is one of the four listed, including Unknown.
        /// Any other EAException, any other exception type and null all give false, because the as
        /// cast yields null for the last two.
        /// </summary>
        public static bool IsInactive(Exception exception)
        {
            var eaException = exception as EAException;

            if (eaException != null)
            {
                var errorCode = eaException.ErrorCode;
                switch (errorCode)
                {
                    case EAException.EAErrorCode.ConnectionTimeout:
                    case EAException.EAErrorCode.CommunicationFailure:
                    case EAException.EAErrorCode.ConnectionInterupted:
                    case EAException.EAErrorCode.Unknown:
                        return true;
                }
                return false;
            }
            return false;
        }
    }
}

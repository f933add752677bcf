/*
 * Translates messages from the card terminal into the host's domain objects: card service replies
 * become TransactionResponse values, a reconciliation reply becomes a Z report receipt, and device
 * requests become replies, stored receipts or pending verifications. The purchase, refund, void,
 * last-transaction and verification paths all go through MapResponseToTransactionResponse. That
 * method first splits on OverallResult, then fills ids, card details, amounts and statuses through
 * small mapping helpers. Device requests that arrive during a transaction go through
 * CreateDeviceMessageResponse, which writes its reply onto the event args and records receipts or
 * pending verification in the data access layer. CreateVerificationResponse later puts the
 * cashier's answer into that prepared reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RenbeNor.Contracts;
using MelveDex.Plugin.RenbeNor.DataAccessLayer;
using MelveDex.Plugin.RenbeNor.PluginLogger;

namespace MelveDex.Plugin.RenbeNor.ResponseHandler
{
    using static VerificationService;
    using static ReceiptService;
    using static AmountService;
    
    /// <summary>
    /// Handles responses from the external accessory
    /// </summary>
    internal class ResponseHandler : IResponseHandler
    {
        /// <summary>
        /// Supplies the receipt line width in characters that the Z report uses to align values and
        /// size separators.
        /// </summary>
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Takes fatal entries just before exceptions are thrown and trace entries for the Z report
        /// and unparseable amounts.
        /// </summary>
        private readonly IPluginLogger _pluginLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseHandler"/> class
        /// </summary>
        /// <param name="settingsService"></param>
        /// <param name="pluginLogger"></param>
        public ResponseHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Processes a purchase response
        /// </summary>
        /// <param name="response">The purchase response</param>
        /// <param name="purchaseRequest">The purchase request</param>
        /// <returns></returns>
        public TransactionResponse ProcessPurchaseResponse(CardServiceResponse response, PurchaseRequest purchaseRequest)
        {
            // The caller's request is passed through so that failures and missing tender fields
            // can fall back to its amounts and original ids.
            return MapResponseToTransactionResponse(response, purchaseRequest);
        }

        /// <summary>
        /// Processes a refund response
        /// </summary>
        /// <param name="response">The refund response</param>
        /// <param name="refundRequest">The refund request</param>
        /// <returns>TransactionResponse</returns>
        public TransactionResponse ProcessRefundResponse(CardServiceResponse response, RefundRequest refundRequest)
        {
            return MapResponseToTransactionResponse(response, refundRequest);
        }

        /// <summary>
        /// Processes a void response
        /// </summary>
        /// <param name="response">The void response</param>
        /// <param name="voidRequest">The void request</param>
        /// <returns>TransactionResponse</returns>
        public TransactionResponse ProcessVoidResponse(CardServiceResponse response, VoidRequest voidRequest)
        {
            return MapResponseToTransactionResponse(response, voidRequest);
        }

        /// <summary>
        /// Processes a get last transaction response
        /// </summary>
        /// <param name="response">the get last transaction response</param>
        /// <returns></returns>
        public TransactionResponse ProcessGetLastTransactionResponse(CardServiceResponse response)
        {
            // A last-transaction query has no request to echo, so an empty BaseRequest supplies
            // the amount fallbacks. The original header's request id replaces the repeat message's
            // own id when the header is present; otherwise the response's RequestId is used.
            return MapResponseToTransactionResponse(response, new BaseRequest(), response.OriginalHeader?.RequestId);
        }

        /// <summary>
        /// Processes a verification required response
        /// </summary>
        /// <param name="response">the verification request response</param>
        /// <returns></returns>
        public TransactionResponse ProcessVerificationRequiredResponse(CardServiceResponse response)
        {
            // The follow-up after a verification answer has no request of its own, so an empty
            // BaseRequest is used and ids come from the response.
            return MapResponseToTransactionResponse(response, new BaseRequest());
        }

        /// <summary>
        /// Creates the response to be sent to the PED in response to a verification request
        /// </summary>
        /// <param name="deviceResponse">The verification request response sent to us from the PED</param>
        /// <param name="verifications">The verification results after user input</param>
        /// <returns> A DeviceResponse object containing the result of the user's input</returns>
        public DeviceResponse CreateVerificationResponse(DeviceResponse deviceResponse, List<Verification> verifications)
        {
            // Find the verification corresponding to the one from the PED so we can get the result
            var verification = verifications.FirstOrDefault(v => v.VerificationType == deviceResponse.VerificationType);
            // Without an answer of the matching type there is no input to send, so the problem is
            // logged as fatal and a NotSupportedException is raised before deviceResponse is
            // changed.
            if (verification == null)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Verification type {deviceResponse.VerificationType} does not exist in the list of verifications.");
                throw new NotSupportedException($"Verification type {deviceResponse.VerificationType} was not provided");
            }

            // Only the nested input string is set; every other field prepared by
            // CreateDeviceMessageResponse is returned as it was.
            deviceResponse.Input.Input.InputString = GetInputString(deviceResponse.VerificationType, verification);
            return deviceResponse;
        }

        /// <summary>
        /// Creates the response to Z report.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        public ReportResponse ProcessZReportResponse(ServiceResponse response)
        {
            // The comparison ignores case, so "Success" and "SUCCESS" both pass. Any other result,
            // including null, throws instead of producing a partial receipt.
            if (!string.Equals(response.OverallResult, "success", StringComparison.InvariantCultureIgnoreCase))
            {
                var errorMessage = "Running End of Day Report Failed: " + response.OverallResult;
                _pluginLogger.Log(LoggingLevel.FATAL, errorMessage);
                throw new EFTException(EFTException.EFTErrorCode.EmptyBatch, errorMessage);
            }

            // Used as the total line width both for right-aligning values and for the length of
            // separator lines.
            var receiptLineSplitter = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            var receipt = new Receipt(ReceiptType.ZReport);
            // Header line naming the POS id, printed bold at medium size.
            receipt.Lines.Add(new ReceiptLine
            {
                Line = AlignLine("Workstaion ID:", response.PosId, receiptLineSplitter),
                TextSize = TextSize.MEDIUM,
                TextWeight = TextWeight.BOLD,
            });
            // Each totals entry produces a block of four lines; an empty TotalAmount array yields
            // a receipt with only the header.
            for (var i = 0; i < response.Reconciliation.TotalAmount.Length; i++)
                // I have to use an indexed loop because I need to know where I am in the array,
                //  so I'd have to map to an anonymous type with the counter in it.
                // Alternatively, I'd still need some condition in every iteration as to whether
                // to print the separator. Iterating over an array doesn't seem
                // to afford a .Count property.
            {
                // Separators go only between blocks, so three totals entries get two separator
                // lines and nothing trails the last block.
                if (i > 0)
                {
                    // "===" is padded with '=' to the full width, so a width of 40 gives forty '='
                    // characters; a width below 3 leaves it as "===".
                    receipt.Lines.Add(new ReceiptLine
                        { Line = CenterLine("===".PadRight(receiptLineSplitter, '='), receiptLineSplitter) });
                }

                var line = response.Reconciliation.TotalAmount[i];
                receipt.Lines.Add(new ReceiptLine
                {
                    Line = AlignLine("Payment Type:", line.PaymentType, receiptLineSplitter),
                });
                receipt.Lines.Add(new ReceiptLine
                {
                    Line = AlignLine("Number of Payments:", line.NumberOfPayments, receiptLineSplitter),
                });
                receipt.Lines.Add(new ReceiptLine
                    { Line = AlignLine("Currency:", line.Currency, receiptLineSplitter) });
                // A value that fails to parse is logged at trace level and printed as "???", so
                // one bad entry does not stop the report. Parsing and the "c" currency format both
                // follow the current culture.
                var valueAsDecimalParseResult = decimal.TryParse(line.Value, out var valueAsDecimal);
                if (!valueAsDecimalParseResult)
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Unable to parse amount {line.Value} while generating end of day report receipt");
                }

                receipt.Lines.Add(new ReceiptLine
                {
                    Line = AlignLine("Amount:", valueAsDecimalParseResult ? valueAsDecimal.ToString("c") : "???",
                        receiptLineSplitter)
                });
            }

            // The whole receipt is written to the trace log before being returned, so the printed
            // text can be checked from logs.
            _pluginLogger.Log(LoggingLevel.TRACE, $"Z Report Receipt: {receipt.PrettyPrint()}");
            return new ReportResponse
            {
                Receipt = receipt
            };
        }

        /// <summary>
        /// Takes a VerificationType and a Verification and returns a string of user input based on the type of input required
        /// </summary>
        /// <param name="verificationType">the Verification type sent from the PED</param>
        /// <param name="verification">the Verification result returned after user input</param>
        /// <returns></returns>
        private string GetInputString(VerificationType verificationType, Verification verification)
        {
            // A signature answer becomes "Y" or "N" through ParseBoolean, card data is sent as the
            // value's text, and any other type sends an empty string.
            switch (verificationType)
            {
                case VerificationType.Signature:
                    return ParseBoolean(verification.Value) ? "Y" : "N";
                case VerificationType.CardData:
                    return verification.Value.ToString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Creates the device message response.
        /// </summary>
        /// <param name="e">The device request.</param>
        /// <param name="dal">The data access layer.</param>
        /// <returns>
        /// bool - should the cashier message be sent to UI.
        /// string - the response to be displayed on the UI.
        /// </returns>
        public (bool SendCashierMessageToUI, string CashierMessage) CreateDeviceMessageResponse(ref TcpMessageHandlerEventArgs e, IDal dal)
        {
            // Input requests pause the transaction until the cashier responds; every other request
            // is acknowledged to the terminal at once.
            if (e.MessageReceived.ServiceRequestType == "Input")
            {
                // EFTService reads this flag to keep the connection open after the transaction
                // call returns, so the answer can be sent later on the same connection.
                e.NeedCashierInput = true;
                // A "GetChar" command asks for typed card data; any other command, and a missing
                // Input element, is treated as a signature check.
                var verificationType = e.MessageReceived.Input?.Command == "GetChar"
                    ? VerificationType.CardData
                    : VerificationType.Signature;
                // The reply is built with an empty input string and left on the event args rather
                // than sent; CreateVerificationResponse fills in the answer later.
                e.MessageResponse = new DeviceResponse
                {
                    VerificationType = verificationType,
                    ServiceRequestType = e.MessageReceived.ServiceRequestType,
                    RequestId = e.MessageReceived.RequestId,
                    ApplicationSender = "MelriVikPos",
                    OverallResult = "Success",
                    Output = new DeviceResponse.OutputElementContract
                    {
                        OutDeviceTarget = e.MessageReceived.Output.OutDeviceTarget,
                        OutResult = "Success"
                    },
                    Input = new DeviceResponse.InputElementContract
                    {
                        InDeviceTarget = e.MessageReceived.Input.InDeviceTarget,
                        InResult = "Success",
                        Input = new DeviceResponse.InputValueContract {InputString = string.Empty}
                    }
                };
                var cashierMessageBuilder = new StringBuilder();
                // A null TextLine array falls back to an empty one, so a verification is still
                // recorded, with an empty prompt.
                foreach (var line in e.MessageReceived?.Output?.TextLine ?? Array.Empty<string>())
                {
                    cashierMessageBuilder.Append(line);
                }
                // The prompt is the text lines joined with no separator, so "SIGN" and "HERE"
                // become "SIGNHERE". It is handed to the data access layer along with the
                // verification type.
                dal.VerificationRequired(verificationType, cashierMessageBuilder.ToString());
                // The input path never returns text for the UI; the prompt reaches the rest of the
                // system through the dal call above.
                return (false, string.Empty);
            }
            
            // Non-input requests are answered immediately with a success reply carrying the same
            // request id and output target.
            e.SendResponseToTerminal = true;
            e.MessageResponse = new DeviceResponse
            {
                ServiceRequestType = e.MessageReceived.ServiceRequestType,
                RequestId = e.MessageReceived.RequestId,
                ApplicationSender = "MelriVikPos",
                OverallResult = "Success",
                Output = new DeviceResponse.OutputElementContract
                {
                    OutDeviceTarget = e.MessageReceived.Output.OutDeviceTarget,
                    OutResult = "Success"
                }
            };
            // Routing follows the output target: receipt text is stored, barcode scanner output is
            // acknowledged and dropped, and any other target's text goes to the cashier.
            switch (e.MessageReceived.Output.OutDeviceTarget)
            {
                case "PrinterReceipt":
                    var receiptText = MapPedReceiptToReceipt(e.MessageReceived);

                    // GetReceiptType throws for anything other than merchant or customer, so only
                    // these two cases can occur here.
                    switch (receiptText.ReceiptType)
                    {
                        case ReceiptType.Merchant:
                            dal.SetMerchantReceipt(receiptText);
                            break;
                        case ReceiptType.Customer:
                            dal.SetCustomerReceipt(receiptText);
                            // A customer receipt also clears any pending verification in the data
                            // access layer, whereas a merchant receipt is only stored.
                            dal.VerificationNotRequired();
                            break;
                    }

                    return (false, string.Empty);

                case "BarcodeScanner":
                    return (false, string.Empty);

                default:
                    // The text lines are joined with no separator and returned with true, so the
                    // caller raises a progress update with them.
                    var cashierMessageBuilder = new StringBuilder();
                    foreach (var line in e.MessageReceived.Output.TextLine)
                    {
                        cashierMessageBuilder.Append(line);
                    }
                    return (true, cashierMessageBuilder.ToString());
            }
        }

        /// <summary>
        /// Converts a device request message to a receipt
        /// </summary>
        /// <param name="receiptRequest">the receipt data sent from the pin pad device</param>
        /// <returns>a receipt</returns>
        public Receipt MapPedReceiptToReceipt(DeviceRequest receiptRequest)
        {
            // Each terminal text line becomes one receipt line, in order, and the receipt is
            // marked mandatory. An unrecognised metadata type throws from GetReceiptType.
            return new Receipt
            {
                Mandatory = true,
                ReceiptType = GetReceiptType(receiptRequest.MetaData.MetaDataType),
                Lines = receiptRequest
                        .Output
                        .TextLine
                        .Select((textLine) => new ReceiptLine(textLine))
                        .ToList()
            };
        }

        /// <summary>
        /// Shared mapping for every card service reply. When originalRequestId is given it takes
        /// the place of the response's own RequestId in both the EFT and transaction ids.
        /// </summary>
        private TransactionResponse MapResponseToTransactionResponse(CardServiceResponse response, BaseRequest request, string originalRequestId = null)
        {
            // The exact string "Failure" produces a minimal Error response with empty receipts;
            // card details, amounts, auth code and verification info are not filled.
            if (response.OverallResult == "Failure")
            {
                return new TransactionResponse(request)
                {
                    Ids =
                    {
                        TransactionDateTime = GetTransactionDateTime(response,request),
                        EFTTransactionId = originalRequestId ?? response.RequestId,
                        TransactionId = originalRequestId ?? response.RequestId,
                    },
                    TransactionType = GetTransactionType(response),
                    EftMessage = response.OverallResult,
                    ResultCode = ResultCode.Error,
                    MerchantReceipt = new Receipt(ReceiptType.Merchant, false),
                    CustomerReceipt = new Receipt(ReceiptType.Customer, false),
                };
            }

            string cmdCode;
            // "Aborted" is replaced by the marker "Cancelled", which GetAuthStatus maps to
            // Cancelled. Otherwise the terminal's action code is used, or an empty string when
            // there is no authorisation, which falls to GetAuthStatus's default case.
            if (response.OverallResult == "Aborted")
            {
                cmdCode = "Cancelled";
            }
            else
            {
                cmdCode = response.Tender?.Authorisation?.ActionCode ?? String.Empty;
            }

            // For example, action code "000" gives Approved, while an empty code gives
            // WaitingForInput if verification is required and Declined if not.
            var authStatus = GetAuthStatus(cmdCode, response.IsVerificationRequired);

            // Each amount and the currency take the tender value when present and otherwise the
            // request's own value converted to text and parsed back, so an empty BaseRequest
            // supplies its defaults. EftMessage repeats the authorisation status name.
            var transactionResponse = new TransactionResponse(request)
            {
                Ids =
                {
                    TransactionDateTime = GetTransactionDateTime(response,request),
                    AuthCode = response.Tender?.Authorisation?.AuthorizationCode ?? string.Empty,
                    EFTTransactionId = originalRequestId ?? response.RequestId,
                    TransactionId = originalRequestId ?? response.RequestId
                },
                CardDetails =
                {
                    CardNumber = response.Tender?.Authorisation?.PanPrint ?? string.Empty,
                    CardExpiryDate = response.Tender?.Authorisation?.ExpiryDate ?? string.Empty,
                    CardIssuer = response.Tender?.Authorisation?.CardReportingName ?? string.Empty,
                },
                AmountBreakdown =
                {
                    TotalAmount =
                        ParseStringToDecimal(response.Tender?.TotalAmount?.Value ?? request.AmountBreakdown.TotalAmount.ToString()),
                    CashbackAmount =
                        ParseStringToDecimal(response.Tender?.TotalAmount?.CashbackAmount ??
                                             request.AmountBreakdown.CashbackAmount.ToString()),
                    TipAmount = ParseStringToDecimal(response.Tender?.TotalAmount?.GratuityAmount ??
                                                     request.AmountBreakdown.TipAmount.ToString()),
                    CurrencyCode =
                        CurrencyCodeService.Instance.GetCurrencyCode(response.Tender?.TotalAmount?.Currency ?? request.AmountBreakdown.CurrencyCode.ToString()),
                },
                AuthorizationStatus = authStatus,
                VerificationMethod =
                    GetVerificationMethod(response.Tender?.Authorisation?.VerificationMethod ?? String.Empty), 
                ResultCode = GetResultCode(response.OverallResult, response.IsVerificationRequired, response.VerificationType),
                MerchantReceipt = response.MerchantReceipt,
                CustomerReceipt = response.CustomerReceipt,
                TransactionType = GetTransactionType(response),
                EftMessage = authStatus.ToString()
            };
            // Only the two verification result codes attach a prompt; other result codes leave
            // VerificationInfo as the constructor set it.
            switch (transactionResponse.ResultCode)
            {
                case ResultCode.SignatureVerificationNeeded:
                    transactionResponse.VerificationInfo =
                        new List<Verification>
                        {
                            new Verification
                            {
                                // Typed as bool because GetInputString later turns a signature
                                // answer into "Y" or "N".
                                DataType = DataType.Bool,
                                DisplayText = response.VerificationText,
                                VerificationType = response.VerificationType
                            }
                        };
                    break;
                case ResultCode.VerifyCardData:
                    transactionResponse.VerificationInfo =
                        new List<Verification>
                        {
                            new Verification
                            {
                                // Typed as string because the typed card data is sent back as its
                                // text.
                                DataType = DataType.String,
                                DisplayText = response.VerificationText,
                                VerificationType = response.VerificationType
                            }
                        };
                    break;
            }

            return transactionResponse;
        }

        /// <summary>
        /// The terminal's authorisation timestamp wins. Without it, purchase and void requests fall
        /// back to their original ids' time, which may be null, and refunds or empty requests get
        /// an empty string.
        /// </summary>
        private string GetTransactionDateTime(CardServiceResponse response, BaseRequest request)
        {
            if (!string.IsNullOrEmpty(response.Tender?.Authorisation?.TimeStamp))
            {
                return response.Tender?.Authorisation?.TimeStamp;
            }

            switch (request)
            {
                case PurchaseRequest purchaseRequest:
                    return purchaseRequest.OriginalIds?.TransactionDateTime;
                case VoidRequest voidRequest:
                    return voidRequest.OriginalIds?.TransactionDateTime;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A null service type gives Unknown before the void flag is checked. The void flag then
        /// overrides the service type, and a repeated message is classified by the request type in
        /// its original header.
        /// </summary>
        private TransactionType GetTransactionType(CardServiceResponse response)
        {
            var responseType = response.ServiceRequestType;
            if (responseType == null)
                return TransactionType.Unknown;
            if (response.IsVoidRequest)
                return TransactionType.Void;

            switch (responseType)
            {
                case "CardPayment":
                    return TransactionType.Purchase;
                case "PaymentRefund":
                    return TransactionType.Refund;
                case "RepeatLastMessage":
                    switch (response.OriginalHeader.RequestType)
                    {
                        case "CardPayment":
                            return TransactionType.Purchase;
                        case "PaymentRefund":
                            return TransactionType.Refund;
                        default:
                            return TransactionType.Unknown;
                    }
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Receives the terminal action code or the "Cancelled" marker. Only the listed codes count
        /// as approved; anything else is WaitingForInput or Declined depending on whether
        /// verification is required.
        /// </summary>
        private AuthorizationStatus GetAuthStatus(string authorizationCode, bool verificationRequired)
        {
            switch (authorizationCode)
            {
                    case "000":
                    case "001":
                    case "002":
                    case "003":
                    case "005":
                    case "006":
                    case "007":
                        return AuthorizationStatus.Approved;
                    case "Cancelled": 
                        return AuthorizationStatus.Cancelled;
                    default:
                        return verificationRequired
                        ? AuthorizationStatus.WaitingForInput
                        : AuthorizationStatus.Declined;
            }
        }

        /// <summary>
        /// A pending verification takes priority over the overall result. Otherwise only an exact,
        /// case-sensitive "Success" gives Success, so "Aborted" maps to Error.
        /// </summary>
        private ResultCode GetResultCode(string overallResult, bool isVerificationRequired, VerificationType verificationType)
        {
            if (isVerificationRequired)
            {
                return verificationType == VerificationType.CardData
                    ? ResultCode.VerifyCardData
                    : ResultCode.SignatureVerificationNeeded;
            }

            return overallResult == "Success" ? ResultCode.Success : ResultCode.Error;
        }

        /// <summary>
        /// The method text is upper-cased before matching, so matching ignores case; an empty
        /// string and any unlisted method give Unknown.
        /// </summary>
        private EFTVerificationMethod GetVerificationMethod(string method)
        {
            switch (method.ToUpper())
            {
                case "PLAINTEXT_PIN_ICC":
                case "ENCYPHER_PIN_ICC":
                    return EFTVerificationMethod.OfflinePIN;
                case "ENCYPHER_PIN_ONLINE":
                    return EFTVerificationMethod.OnlinePIN;
                case "PLAINTEXT_PIN_ICC_AND_SIG":
                case "ENCYPHER_PIN_ICC_AND_SIG":
                    return EFTVerificationMethod.OfflinePINAndSignature;
                case "SIGNATURE":
                    return EFTVerificationMethod.Signature;
                case "NO_CVM_REQUIRED":
                    return EFTVerificationMethod.None;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Null and unrecognised values both reach the default case and throw, so callers receive
        /// only merchant or customer types.
        /// </summary>
        private ReceiptType GetReceiptType(string receiptType)
        {
            switch (receiptType)
            {
                case "MERCHANT_RECEIPT":
                    return ReceiptType.Merchant;
                case "CUSTOMER_RECEIPT":
                    return ReceiptType.Customer;
                default:
                    throw new NotSupportedException($"Receipt type {receiptType} is not currently supported.");
            }
        }
    }
}

/*
 * Builds the plugin's TransactionResponse from the state of a TransactionManager once a card
 * transaction has run. The ids and amounts come from the transaction, and the card details and
 * receipts come from its last payment. The authorization status is set in stages: first from the
 * manager's reason codes, then from the outcome recorded in the last receipt entry, and finally to
 * WaitingForInput when the chosen reason code asks for a signature, address check or voice code.
 * The EFT message is derived from whatever status is left at the end, so the order of these steps
 * decides the text.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using ZalnoNex;
using System;
using System.Linq;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Velletix.Standard
{
    class ResponseHandler
    {
        /// <summary>
        /// baseRequest is optional; when given, the response is built from it before the
        /// transaction fields are filled in. The payment-dependent fields (card details, receipts,
        /// result code and verification prompts) are set only when the transaction has at least one
        /// payment.
        /// </summary>
        public static TransactionResponse ProcessTransactionResponse(TransactionManager manager, int receiptWidth, PluginLogger pluginLogger, BaseRequest baseRequest = null)
        {
            var transaction = manager.Transaction;
            var managerInfo = new ManagerInfo(manager);

            // Only the most recent payment is reported; earlier payments on the same transaction
            // are ignored.
            var payment = transaction.Payments.LastOrDefault();

            var transactionResponse = baseRequest == null ? new TransactionResponse() : new TransactionResponse(baseRequest);
            {
                transactionResponse.Ids = new TransactionIdentification
                {
                    TransactionId = transaction.CardAcceptorTransactionReference,
                    EFTTransactionId = transaction.Id.ToString(),
                    AdditionalId = payment?.Id ?? string.Empty
                };

                // Each amount is formatted with the pattern "0.00" and parsed back, which gives a
                // decimal with two places, so a total of 5 becomes 5.00. Formatting and parsing
                // both use the current culture, so the round trip matches.
                transactionResponse.AmountBreakdown = new AmountBreakdown
                {
                    TotalAmount = Convert.ToDecimal(string.Format("{0:0.00}", transaction.Amount.TotalAmount)),
                    TipAmount = Convert.ToDecimal(string.Format("{0:0.00}", transaction.Amount.Gratuity)),
                    CashbackAmount = Convert.ToDecimal(string.Format("{0:0.00}", transaction.Amount.Cashback)),
                    SurchargeAmount = Convert.ToDecimal(string.Format("{0:0.00}", transaction.Amount.Surcharge)),
                    CurrencyCode = (CurrencyCode)transaction.Amount.CurrencyId
                };

                transactionResponse.TenderType = TenderType.Credit;

                transactionResponse.TransactionType = GetTransactionType(transaction.AuthorizationType);

                // These two checks set only the first guess at the status. The receipt outcome
                // below overwrites it whenever receipt data exists, so they decide the result only
                // when there are no receipts.
                if (manager.Status?.ReasonCode == 9 || managerInfo.StatusData == ReasonCode.Cancel)
                {
                    transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                }
                if (managerInfo.StatusData == ReasonCode.PaymentDeclined)
                {
                    transactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                }

                if (payment != null)
                {
                    transactionResponse.CardDetails = new MelveDex.Domain.EFT.CardDetails
                    {
                        CardIssuer = payment.CardDetails.CardSchemeName,
                        CardExpiryDate = $"{payment.CardDetails.ExpiryDateMM}/{payment.CardDetails.ExpiryDateYY}",
                        CardNumber = payment.CardDetails.StarredPrimaryAccountNumber,
                    };

                    var printData = payment.PrintReceipts.ReceiptPrintData;
                    // The last receipt entry is the one read for the outcome and the verification
                    // method, and its ReceiptData is assumed to be a Data instance.
                    if (printData != null && printData.Length > 0)
                    {
                        transactionResponse.AuthorizationStatus = GetAuthStatus(((Data)printData[printData.Length - 1].ReceiptData).Outcome.TransactionOutcome);
                        transactionResponse.VerificationMethod = GetVerificationMethod(((Data)printData[printData.Length - 1].ReceiptData).CardholderVerificationMethod);
                        // Entries of type 1 become the customer receipt and type 2 the merchant
                        // receipt; any other type is skipped. If several entries share a type, the
                        // last one wins.
                        foreach (var receiptData in printData)
                        {
                            if (receiptData.ReceiptType == 1)
                            {
                                transactionResponse.CustomerReceipt = ReceiptParsing.ProcessReceipt(receiptData, receiptWidth, ReceiptType.Customer, pluginLogger);
                            }
                            else if (receiptData.ReceiptType == 2)
                            {
                                transactionResponse.MerchantReceipt = ReceiptParsing.ProcessReceipt(receiptData, receiptWidth, ReceiptType.Merchant, pluginLogger);
                            }
                        }
                    }

                    // A positive code from ManagerInfo takes priority over the manager's raw
                    // ReasonCode. If neither exists the code stays 0, which gives Success and adds
                    // no verification prompt.
                    var reasonCode = 0;
                    if ((int)managerInfo.StatusData > 0)
                    {
                        reasonCode = (int)managerInfo.StatusData;
                    }
                    else if (manager.Status != null)
                    {
                        reasonCode = manager.Status.ReasonCode;
                    }

                    transactionResponse.ResultCode = GetResultCode(reasonCode, pluginLogger);
                    // This runs after the receipt outcome is applied, so a code needing input
                    // replaces an Approved or Declined status with WaitingForInput.
                    AddVerificationInfo(ref transactionResponse, (PaymentManagerProcessing)manager.Status?.StatusData, reasonCode);
                }

                // WaitingForInput and None are not mapped to any text, so they produce an empty
                // message.
                transactionResponse.EftMessage = GetEFTMessage(transactionResponse.AuthorizationStatus);
            }

            return transactionResponse;

        }

        /// <summary>
        /// Codes 23 and 66 ask for a signature check, 25 for an address and security-code check,
        /// and 30 for a voice authentication code. Each adds one Verification entry and sets
        /// WaitingForInput; other codes leave the response unchanged. These are the same codes that
        /// GetResultCode maps to FurtherInformationNeeded.
        /// </summary>
        private static void AddVerificationInfo(ref TransactionResponse transaction, PaymentManagerProcessing paymentManager, int reasonCode)
        {
            switch (reasonCode)
            {
                case 23:
                case 66:
                    transaction.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                    transaction.VerificationInfo.Add(new Verification
                    {
                        DataType = DataType.Bool,
                        VerificationType = VerificationType.Signature,
                        DisplayText = "Please verify signature on receipt matches signature on card"
                    });
                    break;
                case 25:
                    transaction.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                    // For code 25 the manager's StatusData is read as an address verification
                    // result. For example, house number 2, postcode 4 and CSC 8 show as Full
                    // match, No match and Partial match, followed by "Accept?".
                    transaction.VerificationInfo.Add(new Verification
                    {
                        DataType = DataType.Bool,
                        VerificationType = VerificationType.CardData,
                        DisplayText = GetVerificationString((VerifyAddressVerificationResult)paymentManager.StatusData)
                    });
                    break;
                case 30:
                    transaction.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                    transaction.VerificationInfo.Add(new Verification
                    {
                        DataType = DataType.String,
                        VerificationType = VerificationType.VoiceAuthentication,
                        DisplayText = $"Please provide voice authentication code"
                    });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Outcomes 1 and 3 both count as approved. Any value other than 1 to 4 gives None, which
        /// then leads to an empty EFT message.
        /// </summary>
        private static AuthorizationStatus GetAuthStatus(int transactionOutcome)
        {
            switch (transactionOutcome)
            {
                case 1:
                    return AuthorizationStatus.Approved;
                case 2:
                    return AuthorizationStatus.Declined;
                case 3:
                    return AuthorizationStatus.Approved;
                case 4:
                    return AuthorizationStatus.Cancelled;
                default:
                    return AuthorizationStatus.None;
            }
        }

        /// <summary>
        /// Code 55 is the only failure: it logs a warning about the connection and returns Error.
        /// Every code not listed, including 0, counts as Success.
        /// </summary>
        private static ResultCode GetResultCode(int reasonCode, PluginLogger pluginLogger)
        {
            switch (reasonCode)
            {
                case 23:
                case 25:
                case 30:
                case 66:
                    return ResultCode.FurtherInformationNeeded;
                case 55:
                    pluginLogger.Log(LoggingLevel.WARNING, "Check internet connection. ReasonCode: 55");
                    return ResultCode.Error;
            }

            return ResultCode.Success;
        }

        /// <summary>
        /// Codes 0, 1, 3 and 6 all report no verification method. Code 11 and any value not listed
        /// both give Unknown.
        /// </summary>
        private static EFTVerificationMethod GetVerificationMethod(int verification)
        {
            switch (verification)
            {
                case 0:
                case 1:
                    return EFTVerificationMethod.None;
                case 2:
                    return EFTVerificationMethod.OnlinePIN;
                case 3:
                case 6:
                    return EFTVerificationMethod.None;
                case 4:
                    return EFTVerificationMethod.Signature;
                case 5:
                case 7:
                    return EFTVerificationMethod.OnlinePINAndSignature;
                case 9:
                    return EFTVerificationMethod.OfflinePIN;
                case 10:
                    return EFTVerificationMethod.OfflinePINAndSignature;
                case 11:
                    return EFTVerificationMethod.Unknown;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Each line shows one check result in the order house number, postcode and security code,
        /// followed by a closing question for the operator.
        /// </summary>
        private static string GetVerificationString(VerifyAddressVerificationResult verificationResult)
        {
            return $"" +
                $"House number: {GetMatchLevelString(verificationResult.AddressVerificationSystemHouseNumberResult)}\n" +
                $"Postcode: {GetMatchLevelString(verificationResult.AddressVerificationSystemPostcodeResult)}\n" +
                $"CSC: {GetMatchLevelString(verificationResult.CardSecurityCodeResult)}\n" +
                $"Accept?";
        }

        /// <summary>
        /// Only 0, 1, 2, 4 and 8 have their own text; any other value, such as 3, shows the
        /// unknown-result error text.
        /// </summary>
        private static string GetMatchLevelString(int matchLevel)
        {
            switch (matchLevel)
            {
                case 0:
                    return "Not set.";
                case 1:
                    return "Not checked.";
                case 2:
                    return "Full match.";
                case 4:
                    return "No match.";
                case 8:
                    return "Partial match";
                default:
                    return "Error - unknown result.";
            }
        }

        /// <summary>
        /// Authorization type 1 is a refund (RequestHandler sends it for refunds). Values 0 and 2 to 6
        /// are purchases, and anything else is Unknown.
        /// </summary>
        private static TransactionType GetTransactionType(int authorisationType)
        {
            switch (authorisationType)
            {
                case 0:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                    return TransactionType.Purchase;
                case 1:
                    return TransactionType.Refund;
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Only the three final outcomes have a message here, so a response that is still waiting
        /// for input carries an empty message.
        /// </summary>
        private static string GetEFTMessage(AuthorizationStatus authorizationStatus)
        {
            switch (authorizationStatus)
            {
                case AuthorizationStatus.Approved:
                    return "Payment authorized";
                case AuthorizationStatus.Declined:
                    return "Payment not authorized";
                case AuthorizationStatus.Cancelled:
                    return "Payment cancelled";
                default:
                    return "";
            }
        }
    }
}

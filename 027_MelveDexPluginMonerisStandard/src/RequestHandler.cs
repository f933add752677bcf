using System;
using System.Globalization;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Moneris;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Moneris.Standard
{
    /// <summary>
    /// Class used to handle the request creation logic
    /// </summary>
    internal class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// A constant to hold the decimal format specifier
        /// </summary>
        private const string decimalFormatSpecifier = "#0.00";

        /// <summary>
        /// A private member to hold the reference to the settings service interface implementation
        /// </summary>
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// A private member to hold the reference to the plugin logger interface implementation
        /// </summary>
        private readonly IPluginLogger _pluginLogger;

        /// <summary>
        /// The parameterized constructor that is used to initializes a new instance of the RequestHandler class
        /// </summary>
        /// <param name="settingsService">The settings service interface implementation to use</param>
        /// <param name="pluginLogger">The plugin logger interface implementation to use</param>
        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// A method to create an Init Request (serialized)
        /// </summary>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateInitRequest()
        {
            var request = new MonerisEARequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "initialization",
                Request = new MonerisEAChildRequest
                {
                    TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                    MerchantId = _settingsService.GetValueString(SettingType.MerchantID)
                }
            };

            // The request is serialized to JSON first. The integration fields are then spliced
            // into the text.
            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a Pair Request (serialized)
        /// </summary>
        /// <param name="pin">The pairing pin</param>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreatePairRequest(string? pin = null)
        {
            var request = new MonerisEARequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "pair",
                Request = new MonerisEAChildRequest
                {
                    TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                    PairingToken = pin
                }
            };

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create an Unpair Request (serialized)
        /// </summary>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateUnpairRequest()
        {
            var request = new MonerisEARequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "unpair",
                Request = new MonerisEAChildRequest
                {
                    TerminalId = _settingsService.GetValueString(SettingType.TerminalID)
                }
            };

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a cashback allowance(serialized)
        /// </summary>
        /// <param name="pPurchaseRequest">The purchase request object</param>
        /// <param name="txnType">The transaction type</param>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateCashbackAllowanceRequest(PurchaseRequest pPurchaseRequest, string txnType)
        {
            var request = new MonerisEARequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "cashback",
                Request = new MonerisEAChildRequest
                {
                    EnableCashback = _settingsService.GetValueString(SettingType.EnableCashback),
                    InteracCashbackLimit = _settingsService.GetValueString(SettingType.InteracCashbackLimit),
                    VisaCashbackLimit = _settingsService.GetValueString(SettingType.VisaCashbackLimit),
                    MastercardCashbackLimit = _settingsService.GetValueString(SettingType.MastercardCashbackLimit),
                    AllowCashbackCustomEntry = _settingsService.GetValueString(SettingType.AllowCashbackCustomEntry),
                    PredefinedAmount1 = _settingsService.GetValueString(SettingType.PredefinedAmount1),
                    PredefinedAmount2 = _settingsService.GetValueString(SettingType.PredefinedAmount2),
                    PredefinedAmount3 = _settingsService.GetValueString(SettingType.PredefinedAmount3)
                }
            };

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a surcharge allowance(serialized)
        /// </summary>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateSurchargeAllowanceRequest()
        {
            var request = new MonerisEARequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "surcharge",
                Request = new MonerisEAChildRequest
                {
                    EnableSurcharge = _settingsService.GetValueString(SettingType.EnableSurcharge),
                    SurchargeFeeOnInterac = _settingsService.GetValueString(SettingType.SurchargeFeeOnInterac),
                    SurchargeFeeOnInteracCashback = _settingsService.GetValueString(SettingType.SurchargeFeeOnInteracCashback),
                    ThresholdLimit = _settingsService.GetValueString(SettingType.ThresholdLimit)
                }
            };

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a Purchase Request (serialized)
        /// </summary>
        /// <param name="pPurchaseRequest">The purchase request object</param>
        /// <param name="txnType">The transaction type</param>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreatePurchaseRequest(PurchaseRequest pPurchaseRequest, string txnType)
        {
            var request = new MonerisTransRequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = txnType,
                Request = new MonerisTransChildRequest()
            };

            // TotalAmount is changed only on the non-completion path when cashback is present.
            var amount = pPurchaseRequest.AmountBreakdown.TotalAmount;

            // A completion finishes an earlier transaction. It carries the original terminal
            // transaction number instead of an entry method, cashback adjustment or subtotal, so
            // it sends the full total.
            if (txnType != "completion")
            {
                request.Request.EntryMethod = pPurchaseRequest.ManualEntry ? "M" : _settingsService.GetValueString(SettingType.EntryMethod);
                if (pPurchaseRequest.AmountBreakdown.CashbackAmount > 0)
                {
                    // "B" overrides both manual entry "M" and the configured entry method whenever
                    // cashback is positive.
                    request.Request.EntryMethod = "B";

                    // Cashback is taken out of the amount sent to the terminal. The terminal is
                    // told about it through entry method "B" instead. For example, a total of
                    // 25.00 with 5.00 cashback sends an amount of 20.00.
                    amount -= pPurchaseRequest.AmountBreakdown.CashbackAmount;
                }

                if (_settingsService.GetValueBool(SettingType.TaxOnSubTotalAmount))
                {
                    // Uses the amount after cashback is removed, so the subtotal excludes both
                    // cashback and tax. For example, a total of 25.00 with 5.00 cashback and 2.60
                    // tax gives a subtotal of 17.40. A negative result is formatted as is.
                    var subTotalAmount = amount - pPurchaseRequest.AmountBreakdown.TaxAmount;
                    request.Request.SubtotalAmount = subTotalAmount.ToString(decimalFormatSpecifier, CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // This is null when OriginalIds is missing, so the number is simply left unset.
                request.Request.TxnNumber = pPurchaseRequest.OriginalIds?.EFTTransactionId;
            }

            // Purchases always use the new transaction id as the order id, including completions.
            // Finalize pre-auth uses the original id instead.
            request.Request.OrderId = pPurchaseRequest.TransactionId;
            // "#0.00" always keeps a leading zero and exactly two decimals. InvariantCulture makes
            // the decimal point a "." regardless of the machine locale. For example, 0.5m formats
            // as "0.50".
            request.Request.Amount = amount.ToString(decimalFormatSpecifier, CultureInfo.InvariantCulture);

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a Finalize Pre Authorization Request (serialized)
        /// </summary>
        /// <param name="finalizePreAuthRequest">The finalize pre authorization request object</param>
        /// <param name="txnType">The transaction type</param>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateFinalizePreAuthRequest(FinalizePreAuthRequest finalizePreAuthRequest, string txnType)
        {
            var request = new MonerisTransRequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = txnType,
                Request = new MonerisTransChildRequest()
            };

            if (txnType != "completion")
            {
                request.Request.EntryMethod = finalizePreAuthRequest.ManualEntry ? "M" : _settingsService.GetValueString(SettingType.EntryMethod);
            }
            else
            {
                request.Request.TxnNumber = finalizePreAuthRequest.OriginalIds?.EFTTransactionId;
            }

            // Finalizing refers back to the original order, not to the current transaction id.
            // This is null if OriginalIds is missing.
            request.Request.OrderId = finalizePreAuthRequest.OriginalIds?.TransactionId;
            request.Request.Amount = finalizePreAuthRequest.AmountBreakdown.TotalAmount.ToString(decimalFormatSpecifier, CultureInfo.InvariantCulture);

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a Refund Request (serialized)
        /// </summary>
        /// <param name="pRefundRequest">The refund request object</param>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateRefundRequest(RefundRequest pRefundRequest)
        {
            var request = new MonerisTransRequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "refund",
                Request = new MonerisTransChildRequest
                {
                    EntryMethod = pRefundRequest.ManualEntry ? "M" : _settingsService.GetValueString(SettingType.EntryMethod),
                    OrderId = pRefundRequest.TransactionId,
                    Amount = pRefundRequest.AmountBreakdown.TotalAmount.ToString(decimalFormatSpecifier, CultureInfo.InvariantCulture)
                }
            };

            // A refund tied to an earlier terminal transaction switches to the original order id
            // and transaction number. Otherwise it is sent as a standalone refund under the
            // current transaction id. The check treats both null and empty ids as standalone.
            if (!string.IsNullOrEmpty(pRefundRequest?.OriginalIds?.EFTTransactionId))
            {
                // Overwrites the OrderId set in the initializer above.
                request.Request.OrderId = pRefundRequest.OriginalIds?.TransactionId;
                request.Request.TxnNumber = pRefundRequest.OriginalIds?.EFTTransactionId;
            }

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a Void Request (serialized)
        /// </summary>
        /// <param name="pVoidRequest">The void request object</param>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateVoidRequest(VoidRequest pVoidRequest)
        {
            var request = new MonerisTransRequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "purchaseCorrection",
                Request = new MonerisTransChildRequest()
            };

            request.Request.EntryMethod = pVoidRequest.ManualEntry ? "M" : _settingsService.GetValueString(SettingType.EntryMethod);
            request.Request.Amount = pVoidRequest.AmountBreakdown.TotalAmount.ToString(decimalFormatSpecifier, CultureInfo.InvariantCulture);
            // A void always refers to the original order and terminal transaction number. Both are
            // null when OriginalIds is missing.
            request.Request.OrderId = pVoidRequest.OriginalIds?.TransactionId;
            request.Request.TxnNumber = pVoidRequest.OriginalIds?.EFTTransactionId;

            var serializedRequest = JsonConvert.SerializeObject(request);


            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a Receipt Request (serialized)
        /// </summary>
        /// <param name="type">The receipt type enumeration value</param>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateGetReceiptRequest(ReceiptType type)
        {
            var request = new MonerisEARequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "getReceipt",
                Request = new MonerisEAChildRequest()
            };

            // Receipt types other than Merchant or Customer leave ReceiptType unset.
            if (type == ReceiptType.Merchant)
            {
                request.Request.ReceiptType = "M";
            }
            else if (type == ReceiptType.Customer)
            {
                request.Request.ReceiptType = "C";
            }

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create an encrypted card read Request (serialized)
        /// </summary>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateEncryptedCardReadRequest()
        {
            var request = new MonerisBaseRequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "encryptedCardRead"
            };

            // The base request has no child object, so only the credentials, terminal and type are
            // sent.
            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a batch Request (serialized)
        /// </summary>
        /// <param name="txnType">The transaction type</param>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateBatchRequest(string txnType)
        {
            var request = new MonerisBaseRequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = txnType
            };

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a update terminal request (serialized)
        /// </summary>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateUpdateTerminal()
        {
            var request = new MonerisEARequest
            {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "pedCodeDownload",
                Request = new MonerisEAChildRequest {
                    Locality = "R",
                    Address = _settingsService.GetValueString(SettingType.AdditionalIpAddress),
                    Port = "543",
                    Ssl = "1"
                }
            };

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create a tip enablement request (serialized)
        /// </summary>
        /// <returns>the request (serialized) as a string value</returns>
        public string CreateTipEnablementRequest()
        {
            var request = new MonerisEARequest {
                StoreId = _settingsService.GetValueString(SettingType.MerchantID),
                ApiToken = _settingsService.GetValueString(SettingType.ApiToken),
                TerminalId = _settingsService.GetValueString(SettingType.TerminalID),
                TxnType = "tipPercentageEnablement",
                Request = new MonerisEAChildRequest {
                    EnableTip = _settingsService.GetValueString(SettingType.TipOption) == TipOption.Disabled.ToString() ? "0" : "1",
                    TipOnSubtotal = _settingsService.GetValueBool(SettingType.TaxOnSubTotalAmount) ? "1" : "0",
                    DisplayAmountSelection = _settingsService.GetValueBool(SettingType.DisplayAmountSelection) ? "1" : "0",
                    DisplayPercentageSelection = _settingsService.GetValueBool(SettingType.DisplayPercentageSelection) ? "1" : "0",
                    PredefinedPercentage1 = _settingsService.GetValueInt(SettingType.PredefinedPercentage1) .ToString(),  
                    PredefinedPercentage2 = _settingsService.GetValueInt(SettingType.PredefinedPercentage2).ToString(),  
                    PredefinedPercentage3 = _settingsService.GetValueInt(SettingType.PredefinedPercentage3).ToString(),
                    TipWarningThreshold = _settingsService.GetValueInt(SettingType.TipWarningThreshold).ToString()
                }
            };

            var serializedRequest = JsonConvert.SerializeObject(request);

            serializedRequest = AppendIntegrationMethod(serializedRequest);

            return serializedRequest;
        }

        /// <summary>
        /// A method to create an Init Request for Gift cards
        /// </summary>
        /// <returns>the gift card initialization transaction</returns>
        public ErnexInitialization CreateInitGiftCardRequest()
        {
            // The gift card host address and port come from a single setting string.
            var transaction = new ErnexInitialization(_settingsService.GetValueString(SettingType.SecondaryHostAddress));

            // Logs the full XML of the initialization transaction.
            _pluginLogger.Log(LoggingLevel.INFO, transaction.toXML());

            return transaction;
        }

        /// <summary>
        /// A method to create an Activate Gift Card Request
        /// </summary>
        /// <param name="giftCardRequest">The gift card request object</param>
        /// <param name="encryptedCardData">A string value containing encrypted card data</param>
        /// <returns>the gift card activation transaction</returns>
        public EncErnexGiftActivation CreateActivateGiftCardRequest(GiftCardRequest giftCardRequest, string encryptedCardData)
        {
            var transaction = new EncErnexGiftActivation(
                giftCardRequest.TransactionId,
                giftCardRequest.AmountBreakdown.TotalAmount.ToString("0.00", CultureInfo.InvariantCulture),
                encryptedCardData,
                _settingsService.GetValueString(SettingType.GiftAndLoyaltyCardEcrId));

            // The null-conditional guards only giftCardRequest itself. A null CardDetails still
            // throws. The ToString call below also throws on a null request.
            transaction.SetCvdValue(giftCardRequest?.CardDetails.CardVerificationNumber);

            // Logs the request's own text, followed only by the transaction type name and not its
            // contents.
            _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());
            _pluginLogger.Log(LoggingLevel.INFO, transaction.GetType().Name);

            return transaction;
        }

        /// <summary>
        /// A method to create a Deactivate Gift Card Request
        /// </summary>
        /// <param name="giftCardRequest">The gift card request object</param>
        /// <param name="encryptedCardData">A string value containing encrypted card data</param>
        /// <returns>the gift card deactivation transaction</returns>
        public EncErnexGiftDeactivation CreateDeactivateGiftCardRequest(GiftCardRequest giftCardRequest, string encryptedCardData)
        {
            var transaction = new EncErnexGiftDeactivation(
                string.Empty, 
                encryptedCardData,
                _settingsService.GetValueString(SettingType.GiftAndLoyaltyCardEcrId));
            
            transaction.SetCvdValue(giftCardRequest?.CardDetails.CardVerificationNumber);

            _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());
            _pluginLogger.Log(LoggingLevel.INFO, transaction.GetType().Name);
            
            return transaction;
        }

        /// <summary>
        /// A method to create a Gift Card Balance Inquiry Request
        /// </summary>
        /// <param name="giftCardRequest">The gift card request object</param>
        /// <param name="encryptedCardData">A string value containing encrypted card data</param>
        /// <returns>the gift card balance inquiry transaction</returns>
        public EncErnexGiftCardInq CreateBalanceInquiryGiftCardRequest(GiftCardRequest giftCardRequest, string encryptedCardData)
        {
            var transaction = new EncErnexGiftCardInq(
                encryptedCardData,
                _settingsService.GetValueString(SettingType.GiftAndLoyaltyCardEcrId));

            transaction.SetCvdValue(giftCardRequest?.CardDetails.CardVerificationNumber);

            _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());
            _pluginLogger.Log(LoggingLevel.INFO, transaction.GetType().Name);

            return transaction;
        }

        /// <summary>
        /// A method to create a Gift Card Verify (purchase) Request
        /// </summary>
        /// <param name="transactionId">The transaction identifier</param>
        /// <param name="totalAmount">The total amount value</param>
        /// <param name="cardVerificationNumber">The card verification number</param>
        /// <param name="encryptedCardData">A string value containing encrypted card data</param>
        /// <returns>the gift card purchase transaction</returns>
        public EncErnexGiftPurchase CreateVerifyGiftCardPurchaseRequest(string transactionId, decimal totalAmount, string cardVerificationNumber, string encryptedCardData)
        {
            var transaction = new EncErnexGiftPurchase(
                transactionId, 
                totalAmount.ToString("0.00", CultureInfo.InvariantCulture), 
                encryptedCardData, 
                _settingsService.GetValueString(SettingType.GiftAndLoyaltyCardEcrId));

            transaction.SetCvdValue(cardVerificationNumber);

            // Only the type name is logged, so the card data and CVD are kept out of the log.
            _pluginLogger.Log(LoggingLevel.INFO, transaction.GetType().Name);

            return transaction;
        }

        /// <summary>
        /// A method to create a Gift Card Verify (refund) Request
        /// </summary>
        /// <param name="transactionId">The transaction identifier</param>
        /// <param name="totalAmount">The total amount value</param>
        /// <param name="referenceNumber">The reference number of the member who performed the refund</param>
        /// <param name="cardVerificationNumber">The card verification number</param>
        /// <param name="encryptedCardData">A string value containing encrypted card data</param>
        /// <returns>the gift card refund transaction</returns>
        public EncErnexGiftIndRefund CreateVerifyGiftCardRefundRequest(string transactionId, decimal totalAmount, string referenceNumber, string cardVerificationNumber, string encryptedCardData)
        {
            var transaction = new EncErnexGiftIndRefund(
                transactionId,
                totalAmount.ToString("0.00", CultureInfo.InvariantCulture),
                encryptedCardData,
                _settingsService.GetValueString(SettingType.GiftAndLoyaltyCardEcrId),
                string.Empty,
                referenceNumber);

            transaction.SetCvdValue(cardVerificationNumber);

            _pluginLogger.Log(LoggingLevel.INFO, transaction.GetType().Name);

            return transaction;
        }

        /// <summary>
        /// A method to create a Gift Card Verify (void) Request
        /// </summary>
        /// <param name="transactionId">The transaction identifier</param>
        /// <param name="eftTransactionId">The EFT transaction identifier</param>
        /// <param name="cardVerificationNumber">A string value containing card verification number</param>
        /// <returns>the gift card void transaction</returns>
        public ErnexGiftVoid CreateVerifyGiftCardVoidRequest(string transactionId, string eftTransactionId, string cardVerificationNumber)
        {
            // A gift void is built from ids alone, with no amount, card data or account id.
            var transaction = new ErnexGiftVoid(transactionId, eftTransactionId);
            transaction.SetCvdValue(cardVerificationNumber);

            _pluginLogger.Log(LoggingLevel.INFO, transaction.GetType().Name);

            return transaction;
        }

        /// <summary>
        /// A method to append integration method to the request
        /// </summary>
        /// <param name="request">The request to use using append appending integration method</param>
        /// <returns>the request with integration method as a string value</returns>
        /// <remarks>Used by integrating partners to accomplish connection with polling or url method</remarks>
        private string AppendIntegrationMethod(string request)
        {
            // If the stored setting does not parse as an IntegrationMethod, including when it is
            // empty, the request is returned unchanged, with neither a postback URL nor a polling
            // flag. Enum.TryParse also accepts numeric strings, so a value such as "5" parses even
            // if no member has that value.
            if (Enum.TryParse(_settingsService.GetValueString(SettingType.IntegrationMethod), out IntegrationMethod integration))
            {
                // Every parsed method other than Polling gets the postback URL, including Both and
                // any future member.
                if (integration != IntegrationMethod.Polling)
                {
                    // Splices the field in right after the opening brace of the serialized object,
                    // so the request must be a JSON object beginning with "{". The URL is inserted
                    // without JSON escaping, so a quote or backslash in the setting would produce
                    // invalid JSON.
                    request = $"{request.Substring(0, 1)} \"PostbackUrl\": \"{_settingsService.GetValueString(SettingType.PostbackUrl)}\",{request.Substring(1)}";
                }

                if (integration == IntegrationMethod.Both)
                {
                    // Runs after the postback step, so for Both the result starts with the Polling
                    // field followed by PostbackUrl. Both fields are spliced at character 0, so
                    // the later one ends up first.
                    request = $"{request.Substring(0, 1)} \"Polling\": \"true\",{request.Substring(1)}";
                }
            }

            return request;
        }
    }
}

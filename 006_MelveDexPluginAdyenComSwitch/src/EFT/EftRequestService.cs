/*
 * Builds Adyen Terminal API SaleToPOIRequest messages for purchases, refunds, voids, aborts and
 * transaction-status lookups, and checks whether webhooks are enabled for a given transaction
 * type. Each builder starts from the base request service's default message, sets the header's
 * MessageCategory to match the payload it attaches, then fills SaleData and SaleToAcquirerData
 * from the domain request. Purchase building also hands the payload to the tip service and, for
 * gift cards, the whole message to the gift card service, and reads the cashback setting. Every
 * builder except the webhook check logs failures by message only and rethrows, so callers still
 * see the original exception. Cancel requests depend on the SaleId setting matching the id the
 * payment went out under.
 */
using System;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard;
using MelveDex.Plugin.AdyenCom.Switch.EFT.Tips;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using TransactionIdentification = Adyen.Model.TerminalApi.TransactionIdentification;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT
{
    /// <summary>
    /// Holds no state of its own beyond the injected collaborators, so one instance can build any
    /// number of requests; each call gets a fresh message from DefaultRequest.
    /// </summary>
    internal class EftRequestService : IEftRequestService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IBaseRequestService _baseRequestService;
        /// <summary>
        /// Only used for GiftCard tender purchases, where it may return a different
        /// SaleToPOIRequest than the one passed in.
        /// </summary>
        private readonly IGiftCardRequestService _giftCardRequestService;
        /// <summary>
        /// Adjusts an already built PaymentRequest for tip and ask-gratuity, and its returned
        /// payload replaces the local reference.
        /// </summary>
        private readonly ITipService _tipService;

        public EftRequestService(IPluginLogger pluginLogger, ISettingsService settingsService, IBaseRequestService baseRequestService, IGiftCardRequestService giftCardRequestService, ITipService tipService)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _baseRequestService = baseRequestService;
            _giftCardRequestService = giftCardRequestService;
            _tipService = tipService;
        }

        /// <summary>
        /// Builds the base payment with the total amount and the currency code as text, then layers
        /// on optional parts in a fixed order: card on file, MOTO (which returns at once),
        /// metadata, cashback, tip, ask gratuity, then at most one of QR code, installments or gift
        /// card.
        /// </summary>
        public SaleToPOIRequest ConstructPaymentRequest(PurchaseRequest purchaseRequest)
        {
            // Traces the whole incoming request through its ToString before anything can fail, so
            // a failed build still leaves the input in the log.
            _pluginLogger.Log(LoggingLevel.TRACE, purchaseRequest.ToString());
            try
            {
                // Generate default SaleToPOIRequest
                var saleToPoiRequest = _baseRequestService.DefaultRequest();

                // MessageCategory = PaymentRequest
                saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.Payment;

                // Generate PaymentRequest
                saleToPoiRequest.MessagePayload = new PaymentRequest
                {
                    SaleData = new SaleData
                    {
                        SaleReferenceID = purchaseRequest.MerchantOrderId,
                        SaleTransactionID = new TransactionIdentification()
                        {
                            TransactionID = purchaseRequest.TransactionId,
                            TimeStamp = DateTime.Now.ToUniversalTime()
                        },
                        TokenRequestedType = TokenRequestedType.Customer,
                        SaleToAcquirerData = _baseRequestService.GetAcquirerData()
                    },
                    PaymentTransaction = new PaymentTransaction()
                    {
                        AmountsReq = new AmountsReq()
                        {
                            Currency = purchaseRequest.AmountBreakdown.CurrencyCode.ToString(),
                            RequestedAmount = purchaseRequest.AmountBreakdown.TotalAmount,
                        }
                    }
                };
                // Typed handle to the payload just assigned, so later steps can reach SaleData and
                // PaymentTransaction without repeated casts.
                var msgPayLoad = (PaymentRequest)saleToPoiRequest.MessagePayload;
                // Any non-empty token id marks the payment as card on file; the same id doubles as
                // the shopper reference sent to the acquirer.
                if (!String.IsNullOrEmpty(purchaseRequest.TokenData.Id))
                {
                    //shopper ref provided, by extraordinary assumption this means a card on file is being used
                    msgPayLoad.SaleData.SaleToAcquirerData.RecurringProcessingModel = "UnscheduledCardOnFile";
                    // Written into the SaleToAcquirerData object returned by GetAcquirerData, so
                    // it travels with this request only.
                    msgPayLoad.SaleData.SaleToAcquirerData.ShopperReference = purchaseRequest.TokenData.Id;
                }
                // MOTO returns here, so metadata, cashback, tips, QR, installments and gift card
                // handling never apply; for example a MOTO purchase of 10.00 with 2.00 cashback
                // goes out with RequestedAmount 10.00 and no CashBackAmount.
                if (purchaseRequest.TenderType.Equals(TenderType.MOTO))
                {
                    msgPayLoad.SaleData.SaleToAcquirerData.TenderOption = "MOTO";
                    
                    return saleToPoiRequest;
                }
             
                // Manage additional data
				if (!string.IsNullOrEmpty(purchaseRequest.OriginalIds?.AdditionalId))
				{  
				    // The additional id string is turned into a dictionary by the base service and
				    // replaces any metadata already on the acquirer data.
				    msgPayLoad.SaleData.SaleToAcquirerData.Metadata = _baseRequestService.GetAdditionalDataAsDictionary(purchaseRequest.OriginalIds.AdditionalId);
				}

                // Manage Cashback amount
                if (purchaseRequest.AmountBreakdown.CashbackAmount > 0
                    && _settingsService.GetValueBool(SettingType.EnableCashback))
                {
                    // Cashback is sent only when the amount is positive and the EnableCashback
                    // setting is on; otherwise the request silently omits it and the total stays
                    // as requested.
                    msgPayLoad.PaymentTransaction.AmountsReq.CashBackAmount = purchaseRequest.AmountBreakdown.CashbackAmount;
                }

                // Manage Tip amount
                if(purchaseRequest?.AmountBreakdown?.TipAmount >0)
				    msgPayLoad = _tipService.AddTipToPaymentRequest(msgPayLoad, purchaseRequest.AmountBreakdown);

                // Manage ask gratuity
                if (purchaseRequest.AskGratuity)
                    msgPayLoad = _tipService.AddAskGratuityToPaymentRequest(msgPayLoad, purchaseRequest.AmountBreakdown);

                // Manage Qr Code
                if (!string.IsNullOrEmpty(purchaseRequest.QRCode))
                {
                    // The QR branch wins over tender type: a request with a QR code and
                    // Installments tender is sent as a scanned loyalty stored-value payment with
                    // no instalment data.
                    msgPayLoad.PaymentData = new PaymentData
                    {
                        PaymentInstrumentData = new PaymentInstrumentData
                        {
                            PaymentInstrumentType = PaymentInstrumentType.StoredValue,
                            StoredValueAccountID = new StoredValueAccountID
                            {
                                EntryMode = new[] { EntryModeType.Scanned },
                                StoredValueAccountType = StoredValueAccountType.Loyalty,
                                IdentificationType = IdentificationType.Barcode,
                                StoredValueID = purchaseRequest.QRCode
                            }
                        }
                    };
                }
                else if (purchaseRequest.TenderType == TenderType.Installments)
                {          
                    // Instalments are sent as a monthly calendar plan whose payment count comes
                    // straight from the request; PaymentData is replaced wholesale here.
                    msgPayLoad.PaymentData = new PaymentData
                    {
                        PaymentType = Adyen.Model.TerminalApi.PaymentType.Instalment,
                        Instalment = new Instalment
                        {
                            PeriodUnit = PeriodUnitType.Calendar_Monthly,
                            TotalNbOfPayments = purchaseRequest.Installments.NumberOfInstallments
                        }
                    };
                    // Debit is explicitly not preferred for instalment payments; any earlier
                    // TransactionConditions on the payload are overwritten.
                    msgPayLoad.PaymentTransaction.TransactionConditions = new TransactionConditions
                    {
                        DebitPreferredFlag = false
                    };
                }
                // Manage gift card
                else if (purchaseRequest.TenderType == TenderType.GiftCard)
                    saleToPoiRequest = _giftCardRequestService.PurchaseRequest(purchaseRequest, saleToPoiRequest);
                // For GiftCard tender this is the message returned by the gift card service, not
                // necessarily the one built above.
                return saleToPoiRequest;
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the stack trace is kept for the caller by
                // the bare rethrow below.
                _pluginLogger.Log(LoggingLevel.ERROR,e.Message);
                // Rethrows the same exception object with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Chooses between two shapes: a Reversal of the original terminal transaction when
        /// OriginalIds.EFTTransactionId is present, otherwise an unreferenced refund sent as a
        /// Payment message with PaymentType Refund. Both use the request's total amount and
        /// currency and attach metadata the same way.
        /// </summary>
        public SaleToPOIRequest ConstructRefundRequest(RefundRequest requestData)
        {
            // Traces the incoming refund before building so failures can be matched to their
            // input.
            _pluginLogger.Log(LoggingLevel.TRACE, requestData.ToString());
            try
            {
                // Generate default SaleToPOIRequest
                var saleToPoiRequest = _baseRequestService.DefaultRequest();

                // MessageCategory = ReversalRequest
                if (!string.IsNullOrEmpty(requestData.OriginalIds?.EFTTransactionId))
                {
                    // The reversal targets the original POI transaction id; its timestamp is the
                    // time of this build, not of the original sale.
                    saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.Reversal;

                    // Generate reversal request
                    saleToPoiRequest.MessagePayload = new ReversalRequest
                    {
                        OriginalPOITransaction = new OriginalPOITransaction()
                        {
                            POITransactionID = new TransactionIdentification()
                            {
                                TransactionID = requestData.OriginalIds.EFTTransactionId,
                                TimeStamp = DateTime.Now.ToUniversalTime()
                            }
                        },
                        ReversalReason = ReversalReasonType.MerchantCancel,
                        ReversedAmount = requestData.AmountBreakdown.TotalAmount,
                        SaleData = new SaleData
                        {
                            SaleReferenceID = requestData.MerchantOrderId,
                            SaleTransactionID = new TransactionIdentification()
                            {
                                TransactionID = requestData.TransactionId,
                                TimeStamp = DateTime.Now.ToUniversalTime()
                            },
                            TokenRequestedType = TokenRequestedType.Customer,
                            SaleToAcquirerData = _baseRequestService.GetAcquirerData()
                        },
                    };
                    ((ReversalRequest)saleToPoiRequest.MessagePayload).SaleData.SaleToAcquirerData.Currency =
                        requestData.AmountBreakdown.CurrencyCode.ToString();

                    // Manage additional data
                    if (!string.IsNullOrEmpty(requestData.OriginalIds?.AdditionalId))
                    {
                        ((ReversalRequest) saleToPoiRequest.MessagePayload).SaleData.SaleToAcquirerData.Metadata =
                            _baseRequestService.GetAdditionalDataAsDictionary(
                                            requestData.OriginalIds.AdditionalId);
                    }
                }
                else
                {
                    // MessageCategory = PaymentRequest
                    saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.Payment;

                    // Generate PaymentRequest
                    saleToPoiRequest.MessagePayload = new PaymentRequest
                    {
                        SaleData = new SaleData
                        {
                            SaleReferenceID = requestData.MerchantOrderId,
                            SaleTransactionID = new TransactionIdentification()
                            {
                                TransactionID = requestData.TransactionId,
                                TimeStamp = DateTime.Now.ToUniversalTime()
                            },
                            TokenRequestedType = TokenRequestedType.Customer,
                            SaleToAcquirerData = _baseRequestService.GetAcquirerData()
                        },
                        PaymentTransaction = new PaymentTransaction()
                        {
                            AmountsReq = new AmountsReq()
                            {
                                Currency = requestData.AmountBreakdown.CurrencyCode.ToString(),
                                RequestedAmount = requestData.AmountBreakdown.TotalAmount
                            }
                        },
                        PaymentData = new PaymentData
                        {
                            PaymentType = Adyen.Model.TerminalApi.PaymentType.Refund
                        }
                    };
                    ((PaymentRequest)saleToPoiRequest.MessagePayload).SaleData.SaleToAcquirerData.Currency =
                        requestData.AmountBreakdown.CurrencyCode.ToString();
                    // Manage additional data
                    if (!string.IsNullOrEmpty(requestData.OriginalIds?.AdditionalId))
                    {
                        ((PaymentRequest) saleToPoiRequest.MessagePayload).SaleData.SaleToAcquirerData.Metadata =
                            _baseRequestService.GetAdditionalDataAsDictionary(
                                            requestData.OriginalIds.AdditionalId);
                    }
                }

                // Only the unreferenced refund, a PaymentRequest, carries the MOTO option; when
                // OriginalIds.EFTTransactionId is set the payload built above is a ReversalRequest
                // of the original transaction and is sent as built.
                if (requestData.TenderType.Equals(TenderType.MOTO) && saleToPoiRequest.MessagePayload is PaymentRequest)
                {
                    ((PaymentRequest)saleToPoiRequest.MessagePayload).SaleData.SaleToAcquirerData.TenderOption =
                        "MOTO";
                }
                // The returned message's category and payload type always agree, Reversal with
                // ReversalRequest or Payment with PaymentRequest.
                return saleToPoiRequest;
            }
            catch (Exception e)
            {
                // Logs the message only, then rethrows unchanged.
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Tests OriginalIds.TransactionId, while ConstructRefundRequest picks reversal by
        /// OriginalIds.EFTTransactionId; a request can therefore count as referenced here yet be
        /// built as an unreferenced refund, or the reverse.
        /// </summary>
        public bool IsReferencedRefundRequest(RefundRequest refundRequest)
        {
            return !String.IsNullOrEmpty(refundRequest.OriginalIds.TransactionId);
        }

        /// <summary>
        /// A void is always a Reversal with MerchantCancel as reason and no ReversedAmount, and its
        /// SaleData carries no SaleReferenceID. The target is OriginalIds.EFTTransactionId with no
        /// empty check.
        /// </summary>
        public SaleToPOIRequest ConstructVoidRequest(VoidRequest requestData)
        {
            // Traces the void request before building, matching the other builders.
            _pluginLogger.Log(LoggingLevel.TRACE, requestData.ToString());
            try
            {
                // Generate default SaleToPOIRequest
                var saleToPoiRequest = _baseRequestService.DefaultRequest();

                // MessageCategory = ReversalRequest
                saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.Reversal;

                // Generate reversal request
                saleToPoiRequest.MessagePayload = new ReversalRequest
                {
                    OriginalPOITransaction = new OriginalPOITransaction()
                    {
                        POITransactionID = new TransactionIdentification()
                        {
                            TransactionID = requestData.OriginalIds.EFTTransactionId,
                            TimeStamp = DateTime.Now.ToUniversalTime()
                        }
                    },
                    ReversalReason = ReversalReasonType.MerchantCancel,
                    SaleData = new SaleData
                    {
                        SaleToAcquirerData = _baseRequestService.GetAcquirerData(),
                        SaleTransactionID = new TransactionIdentification()
                        {
                            TransactionID = requestData.TransactionId,
                            TimeStamp = DateTime.Now.ToUniversalTime()
                        },
                        TokenRequestedType = TokenRequestedType.Customer
                    }
                };

                // Manage additional data
                if (!string.IsNullOrEmpty(requestData.OriginalIds?.AdditionalId))
                {
                    ((ReversalRequest) saleToPoiRequest.MessagePayload).SaleData.SaleToAcquirerData.Metadata =
                        _baseRequestService.GetAdditionalDataAsDictionary(
                                        requestData.OriginalIds.AdditionalId);
                }

                // Metadata is the only optional part of a void; nothing depends on tender type.
                return saleToPoiRequest;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Aborts the in-flight payment identified by lastServiceId; SaleID must match the id the
        /// payment was sent under, which here comes from the SaleId setting.
        /// </summary>
        public SaleToPOIRequest ConstructCancelRequest(string lastServiceId)
        {
            // Unlike the other builders there is no trace of the input; an empty or null
            // lastServiceId is passed through as is.
            try
            {
                // Generate default SaleToPOIRequest
                var saleToPoiRequest = _baseRequestService.DefaultRequest();
                // MessageCategory = AbortRequest
                saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.Abort;
                // Generate AbortRequest
                saleToPoiRequest.MessagePayload = new AbortRequest
                {
                    AbortReason = "MerchantAbort",
                    MessageReference = new MessageReference
                    {
                        SaleID = _settingsService.GetValueString(SettingType.SaleId),
                        ServiceID = lastServiceId,
                        MessageCategory = MessageCategoryType.Payment
                    }
                };
                // The reference names the Payment category, so this abort is aimed only at a
                // payment in flight.
                return saleToPoiRequest;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Takes no input: which transaction is queried is left to the default message built by the
        /// base service, and the payload asks for both cashier and customer receipts.
        /// </summary>
        public SaleToPOIRequest ConstructGetTransactionRequest()
        {
            try
            {
                // Generate default SaleToPOIRequest
                var saleToPoiRequest = _baseRequestService.DefaultRequest();
                // MessageCategory = TransactionStatus
                saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.TransactionStatus;
                // Generate TransactionStatusRequest
                saleToPoiRequest.MessagePayload = new TransactionStatusRequest()
                {
                    DocumentQualifier = new[]
                        {DocumentQualifierType.CashierReceipt, DocumentQualifierType.CustomerReceipt},
                    ReceiptReprintFlag = true
                };
                // Receipts come back flagged as reprints because ReceiptReprintFlag is set.
                return saleToPoiRequest;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw;
            }
            
        }

        /// <summary>
        /// Throws NotSupported when the WebhooksEnabled setting is off; callers use
        /// it to refuse transaction types that depend on webhooks. The logged message says why,
        /// while the thrown one omits the webhook detail.
        /// </summary>
        public void ThrowExceptionIfWebhooksNotEnabled(string transactionType)
        {
            // Read on each call, so a changed setting takes effect on the next check.
            var isWebhooksEnabled =  _settingsService.GetValueBool(SettingType.WebhooksEnabled);
            
            // When webhooks are enabled the method returns with nothing logged.
            if (!isWebhooksEnabled)
            {
                // Logs at ERROR level before throwing, naming the given transaction type in the
                // text.
                _pluginLogger.Log(LoggingLevel.ERROR, $"{transactionType} not supported with the current setup. Webhook setup required.");
                // The error code NotSupported lets callers tell this refusal apart from other EFT
                // failures.
                throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"{transactionType} not supported with the current setup.");
            }
        }
    }
}

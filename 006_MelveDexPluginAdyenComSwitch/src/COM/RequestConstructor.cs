/*
 * Builds the request objects this plugin sends to Adyen: Nexo SaleToPOIRequest messages for the
 * payment terminal, and classic API model objects for recurring payments and for modifications
 * (adjust authorisation, capture, cancel). Every terminal request starts from DefaultRequest,
 * which fills the header from settings and stamps a fresh random ServiceID that it also stores in
 * LastServiceId. Each builder then sets the message category and attaches its own payload. The
 * abort builder reads that stored ID, so it must run on the same instance directly after the
 * request it aborts. Failures in the larger builders are logged as FATAL and rethrown to the
 * caller.
 */
using Adyen.Model.ApplicationInformation;
using Adyen.Model.Nexo;
using Adyen.Model.Nexo.Message;
using Adyen.Model.Terminal;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Linq;
namespace MelveDex.Plugin.AdyenCom.Switch.COM
{
    /// <summary>
    /// Holds no request state apart from LastServiceId, and every setting is read again on each
    /// property access, so a settings change takes effect on the next request built.
    /// </summary>
    internal class RequestConstructor
    {
        /// <summary>
        /// Source of every configured value used here (merchant account, sale and terminal IDs,
        /// gift card entry style, cashback and receipt options, manufacturer and version).
        /// </summary>
        private readonly ISettingsService settingsService;

        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// ServiceID of the most recent request built by DefaultRequest; it is overwritten by every
        /// terminal builder and read by the abort builder to point at the transaction it cancels.
        /// </summary>
        private string LastServiceId { get; set; }

        /// <summary>
        /// When true, gift cards are read from the magnetic stripe; when false, the card number is
        /// treated as keyed, which changes both EntryMode and GiftCardNumber below.
        /// </summary>
        private bool SwipeGiftCard => settingsService.GetValueBool(SettingType.SwipeGiftCard);

        private string SaleId => settingsService.GetValueString(SettingType.SaleId);
        private string TerminalId => settingsService.GetValueString(SettingType.TerminalID);

        public RequestConstructor(ISettingsService ss , PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;

            settingsService = ss;
        }

        /// <summary>
        /// A new SaleToAcquirerData is built on every read, so builders that change the object they
        /// got (currency, metadata, tender option) never alter the copy another request receives.
        /// </summary>
        private SaleToAcquirerData acquirerData => new SaleToAcquirerData
        {ApplicationInfo = new ApplicationInfo{ExternalPlatform = new ExternalPlatform{Integrator = "MelveDex", Name = settingsService.GetValueString(SettingType.ApplicationManufacturer), Version=settingsService.GetValueString(SettingType.Version)}}};

        /// <summary>
        /// Entry mode used in every gift card account ID: MagStripe when swiping is enabled,
        /// otherwise Keyed.
        /// </summary>
        private EntryModeType[] EntryMode => SwipeGiftCard
            ? new[] { EntryModeType.MagStripe}
            : new[] { EntryModeType.Keyed};

        /// <summary>
        /// Swiped cards send an empty StoredValueID, since the terminal reads the number; keyed
        /// cards send this fixed string instead.
        /// </summary>
        private string GiftCardNumber => SwipeGiftCard
            ? string.Empty
            : "xxxxxxxxxxxxxxxxxxx";

        /// <summary>
        /// Builds a classic API card-not-present payment against a stored shopper token, rather
        /// than a terminal message.
        /// </summary>
        public Adyen.Model.PaymentRequest ConstructRecurringPaymentRequest(PurchaseRequest purchaseRequest)
        {
            // Amounts here are in minor units: TotalAmount 12.34 times 100 gives 1234, and the
            // long cast truncates, so 12.345 becomes 1234. ShopperReference carries the stored
            // token, and "LATEST" together with ContAuth charges the shopper's most recently
            // stored recurring details without the shopper present.
            var requestForRecurring = new Adyen.Model.PaymentRequest()
            {
                Amount = new Adyen.Model.Amount()
                {
                    Value = (long)(purchaseRequest.AmountBreakdown.TotalAmount * 100),
                    Currency = purchaseRequest.AmountBreakdown.CurrencyCode.ToString()
                },
                Reference = purchaseRequest.TransactionId,
                MerchantOrderReference = purchaseRequest.MerchantOrderId,
                MerchantAccount = settingsService.GetValueString(SettingType.MerchantID),
                ShopperReference = purchaseRequest.Token,
                SelectedRecurringDetailReference = "LATEST",
                Recurring = new Adyen.Model.Recurring.Recurring()
                {
                    Contract = Adyen.Model.Recurring.Recurring.ContractEnum.RECURRING
                },
                ShopperInteraction = Adyen.Model.Enum.ShopperInteraction.ContAuth
            };
            return requestForRecurring;
        }

        /// <summary>
        /// Builds a terminal payment flagged as a pre-authorisation that also asks for a RECURRING
        /// contract, so the card can be tokenised for later charges. shopperReference must not be
        /// null, because its Length is read.
        /// </summary>
        public SaleToPOIRequest ConstructPreAuthRequest(PurchaseRequest requestData, string shopperReference = "")
        {
            try
            {
                var request = DefaultRequest();
                request.MessageHeader.MessageCategory = MessageCategoryType.Payment;

                
                // Takes one fresh acquirer-data object, then changes it before attaching it, so
                // the changes belong to this request alone.
                var acquirerData = this.acquirerData;
                
                // The transaction ID becomes the shopper reference for the recurring contract, and
                // the optional shopperReference argument is sent as the shopper email.
                acquirerData.ShopperReference = requestData.TransactionId;
                acquirerData.ShopperEmail=shopperReference;
                acquirerData.RecurringContract ="RECURRING";
                // The authorisationType "PreAuth" entry is what turns this ordinary Payment
                // message into a pre-authorisation.
                acquirerData.AdditionalData= new Dictionary<string,string>()
                {
                    { "authorisationType", "PreAuth" }
                };
                // Terminal amounts stay in major units as decimals, unlike the minor units of the
                // classic API builders. A non-empty shopperReference requests a Transaction token;
                // an empty one requests a Customer token.
                request.MessagePayload = new PaymentRequest
                {
                    SaleData = new SaleData
                    {
                        SaleReferenceID = requestData.MerchantOrderId,
                        SaleToAcquirerData = acquirerData,
                        SaleTransactionID = new TransactionIdentification
                        {
                            TransactionID = requestData.TransactionId,
                            TimeStamp = DateTime.Now.ToUniversalTime()
                        }, TokenRequestedType = shopperReference.Length > 0 ? TokenRequestedType.Transaction : TokenRequestedType.Customer
                    },
                    PaymentTransaction = new PaymentTransaction
                    {
                        AmountsReq = new AmountsReq
                        {
                            Currency = requestData.AmountBreakdown.CurrencyCode.ToString(),
                            RequestedAmount = requestData.AmountBreakdown.TotalAmount,
                        }
                    }
                };
                // Cashback is added only when the breakdown has a positive cashback amount and the
                // EnableCashback setting is on; otherwise the request carries the total alone.
                if ((requestData.AmountBreakdown.CashbackAmount > decimal.Zero) && (settingsService.GetValueBool(SettingType.EnableCashback) == true))
                {
                    ((PaymentRequest)request.MessagePayload).PaymentTransaction.AmountsReq.CashBackAmount = requestData.AmountBreakdown.CashbackAmount;
                }
                // TenderOption holds a single string, so when both gratuity and MOTO apply, the
                // MOTO assignment below replaces "AskGratuity".
                if(requestData.AskGratuity == true )
                {
                    ((PaymentRequest)request.MessagePayload).SaleData.SaleToAcquirerData.TenderOption = "AskGratuity"; 
                }

                if (requestData.TenderType.Equals(TenderType.MOTO)) {
                    ((PaymentRequest)request.MessagePayload).SaleData.SaleToAcquirerData.TenderOption = "MOTO";
                }
                return request;
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the bare throw passes the original
                // exception and stack trace on to the caller.
                _pluginLogger.Log(LoggingLevel.FATAL,e.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds a classic API authorisation adjustment marked as a DelayedCharge against the
        /// original payment's PSP reference.
        /// </summary>
        public Adyen.Model.Modification.AdjustAuthorisationRequest ConstructDelayedRequest(PurchaseRequest requestData, string merchantId)
        {
            // Converts to minor units through uint: 25.50 gives 2550, and any fraction of a minor
            // unit is dropped. Because decimal-to-uint conversion is checked, a negative total, or
            // one above uint range after scaling, throws OverflowException.
            var maximumTransactionAmountTotal = (uint)(requestData.AmountBreakdown.TotalAmount * 100);
            // A uint always formats as a valid long, so this parse always succeeds and maxAmount
            // equals the scaled amount.
            long.TryParse(maximumTransactionAmountTotal.ToString(), out long maxAmount);
            var requestAmount = new Adyen.Model.Amount(requestData.AmountBreakdown.CurrencyCode.ToString(), maxAmount);


            var request = new Adyen.Model.Modification.AdjustAuthorisationRequest
            {
                MerchantAccount = merchantId,
                ModificationAmount = requestAmount,
                OriginalReference = GetPSPReference(requestData.OriginalIds.EFTTransactionId),
                Reference = requestData.TransactionId,
                AdditionalData = new Dictionary<string, string>
                    {
                        {
                            "industryUsage", "DelayedCharge"
                        }
                    }

            };
            return request;
        }

        /// <summary>
        /// Builds the classic API capture that finalises a pre-authorisation, using the same
        /// minor-unit conversion and range limits as ConstructDelayedRequest.
        /// </summary>
        public Adyen.Model.Modification.CaptureRequest ConstructCaptureRequest(FinalizePreAuthRequest requestData, string merchantId)
        {
            var maximumTransactionAmountTotal = (uint)(requestData.AmountBreakdown.TotalAmount * 100);
            long.TryParse(maximumTransactionAmountTotal.ToString(), out long maxAmount);
            var requestAmount = new Adyen.Model.Amount(requestData.AmountBreakdown.CurrencyCode.ToString(), maxAmount);


            var request = new Adyen.Model.Modification.CaptureRequest
            {
                MerchantAccount = merchantId,
                ModificationAmount = requestAmount,
                OriginalReference = GetPSPReference(requestData.OriginalIds.EFTTransactionId),
                Reference = requestData.TransactionId,
            };
            return request;
        }

        /// <summary>
        /// Builds a classic API cancel of an authorised payment. The merchant account comes from
        /// settings here, whereas the capture and adjust builders receive it as an argument.
        /// </summary>
        public Adyen.Model.Modification.CancelRequest ConstructCancelRequest(VoidRequest requestData)
        {
            // The original payment's reference is reused as this modification's own Reference, not
            // the void request's new transaction ID.
            var request = new Adyen.Model.Modification.CancelRequest
            {
                MerchantAccount = settingsService.GetValueString(SettingType.MerchantID),
                OriginalReference = GetPSPReference(requestData.OriginalIds.EFTTransactionId),
                Reference = requestData.OriginalIds.TransactionId
            };

            return request;
        }


        /// <summary>
        /// Request to acquire data for future use
        /// </summary>
        public SaleToPOIRequest ConstructCardAcquisitionRequest(BaseRequest requestData)
        {
            // Card acquisition reads the card without charging it, requests a Transaction token,
            // and sends the total only so the terminal can show the amount.
            var request = DefaultRequest();
            request.MessageHeader.MessageCategory = MessageCategoryType.CardAcquisition;
            request.MessagePayload = new CardAcquisitionRequest
            {
                SaleData = new SaleData
                {
                    SaleReferenceID = requestData.MerchantOrderId,
                    SaleTransactionID = new TransactionIdentification
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = DateTime.Now.ToUniversalTime()
                    },
                    TokenRequestedType = TokenRequestedType.Transaction,
                    SaleToAcquirerData = acquirerData
                },
                CardAcquisitionTransaction = new CardAcquisitionTransaction
                {
                    TotalAmount = requestData.AmountBreakdown.TotalAmount
                }

            };
            return request;
        }


        /// <summary>
        /// Refunds transaction by referencing original transaction, or sending as a raw payment
        /// </summary>
        /// <param name="requestData">Refund payment service object</param>
        /// <returns>Request ready to be sent to the terminal</returns>
        public SaleToPOIRequest ConstructRefundRequest(RefundRequest requestData)
        {
            // Chooses between two message shapes depending on whether the original terminal
            // transaction ID is known.
            try
            {
                var request = DefaultRequest();

                // A refund that names its original EFT transaction becomes a referenced Reversal;
                // without that ID it becomes an unreferenced Payment with PaymentType Refund.
                if (!string.IsNullOrEmpty(requestData.OriginalIds?.EFTTransactionId))
                {
                    // The reversal points at the original POI transaction ID, while the sale
                    // transaction ID reuses the original sale-side transaction ID rather than the
                    // refund's own ID.
                    request.MessageHeader.MessageCategory = MessageCategoryType.Reversal;
                    request.MessagePayload = new ReversalRequest
                    {
                        OriginalPOITransaction = new OriginalPOITransaction
                        {
                            POITransactionID = new TransactionIdentification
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

                            SaleTransactionID = new TransactionIdentification
                            {
                                TransactionID = requestData.OriginalIds.TransactionId,
                                TimeStamp = DateTime.Now.ToUniversalTime()
                            },
                            TokenRequestedType = TokenRequestedType.Customer,
                            SaleToAcquirerData = acquirerData

                        }

                    };
                    ((ReversalRequest)request.MessagePayload).SaleData.SaleToAcquirerData.Currency = requestData.AmountBreakdown.CurrencyCode.ToString();
          
                    // AdditionalId is optional; when present, its "key:value" pairs are parsed and
                    // sent as acquirer metadata.
                    if (!string.IsNullOrEmpty(requestData.OriginalIds?.AdditionalId))
                    {
                        ((ReversalRequest)request.MessagePayload).SaleData.SaleToAcquirerData.Metadata = GetAdditionalDataAsDictionary(requestData.OriginalIds.AdditionalId);
                    }
                }
                else
                {
                    // Unreferenced refund: the terminal reads a card and credits RequestedAmount
                    // to it as a new transaction identified by the refund's own TransactionId.
                    request.MessageHeader.MessageCategory = MessageCategoryType.Payment;
                    request.MessagePayload = new PaymentRequest
                    {
                        SaleData = new SaleData
                        {
                            SaleReferenceID = requestData.MerchantOrderId,
                            SaleTransactionID = new TransactionIdentification
                            {
                                TransactionID = requestData.TransactionId,
                                TimeStamp = DateTime.Now.ToUniversalTime()
                            },

                            TokenRequestedType = TokenRequestedType.Customer,
                            SaleToAcquirerData = acquirerData
                        },
                        PaymentTransaction = new PaymentTransaction
                        {
                            AmountsReq = new AmountsReq
                            {
                                Currency = requestData.AmountBreakdown.CurrencyCode.ToString(),
                                RequestedAmount = requestData.AmountBreakdown.TotalAmount,
                            }
                        },
                        PaymentData = new PaymentData
                        {
                            PaymentType = PaymentType.Refund
                        }
                    };
                    ((PaymentRequest)request.MessagePayload).SaleData.SaleToAcquirerData.Currency = requestData.AmountBreakdown.CurrencyCode.ToString();
  
                    if (!string.IsNullOrEmpty(requestData.OriginalIds?.AdditionalId))
                    {
                        ((PaymentRequest)request.MessagePayload).SaleData.SaleToAcquirerData.Metadata = GetAdditionalDataAsDictionary(requestData.OriginalIds.AdditionalId);
                    }


                    // For gift cards the whole PaymentData is replaced, keeping PaymentType Refund
                    // and adding the stored-value account details built from the swipe-or-keyed
                    // settings.
                    if (requestData.TenderType == TenderType.GiftCard)
                    {
                        ((PaymentRequest)request.MessagePayload).PaymentData = new PaymentData
                        {
                            PaymentType = PaymentType.Refund,
                            PaymentInstrumentData = new PaymentInstrumentData
                            {
                                PaymentInstrumentType = PaymentInstrumentType.StoredValue,
                                StoredValueAccountID = new StoredValueAccountID
                                {
                                    StoredValueAccountType = StoredValueAccountType.GiftCard,
                                    IdentificationType = IdentificationType.PAN,
                                    EntryMode = EntryMode,
                                    StoredValueID = GiftCardNumber
                                }
                            }
                        };
                    }
                    // MOTO marks the unreferenced refund as a card-not-present entry; a referenced
                    // reversal never gets this option.
                    if (requestData.TenderType.Equals(TenderType.MOTO))
                    {
                        ((PaymentRequest)request.MessagePayload).SaleData.SaleToAcquirerData.TenderOption = "MOTO";
                    }

                }

                return request;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Voids payment by referencing original transaction
        /// </summary>
        /// <param name="requestData">Void payment service object</param>
        public SaleToPOIRequest ConstructVoidRequest(VoidRequest requestData)
        {
            try
            {
                // A void is always a Reversal of the original POI transaction with MerchantCancel
                // as the reason. Unlike a referenced refund, it carries no reversed amount and no
                // sale data by default.
                var request = DefaultRequest();
                request.MessageHeader.MessageCategory = MessageCategoryType.Reversal;
                request.MessagePayload = new ReversalRequest
                {
                    OriginalPOITransaction = new OriginalPOITransaction
                    {
                        POITransactionID = new TransactionIdentification
                        {
                            TransactionID = requestData.OriginalIds.EFTTransactionId,
                            TimeStamp = DateTime.Now.ToUniversalTime()
                        }
                    },
                    ReversalReason = ReversalReasonType.MerchantCancel



                };

                // SaleData is added only when metadata must travel with the void, so a void
                // without AdditionalId sends the reversal with no sale data at all.
                if (!string.IsNullOrEmpty(requestData.OriginalIds?.AdditionalId))
                {
                    // The new SaleData carries an empty acquirer-data object that will receive the
                    // metadata, plus the void's own transaction ID.
                    if (((ReversalRequest)request.MessagePayload).SaleData == null || ((ReversalRequest)request.MessagePayload).SaleData.SaleToAcquirerData == null)
                    {
                        ((ReversalRequest)request.MessagePayload).SaleData = new SaleData
                        {
                            SaleToAcquirerData = new SaleToAcquirerData(),

                            SaleTransactionID = new TransactionIdentification
                            {
                                TransactionID = requestData.TransactionId,
                                TimeStamp = DateTime.Now.ToUniversalTime()
                            }
                        };
                    }


                    ((ReversalRequest)request.MessagePayload).SaleData.SaleToAcquirerData.Metadata = GetAdditionalDataAsDictionary(requestData.OriginalIds.AdditionalId);
                }

                return request;
            }
            catch (Exception e)
            {

                _pluginLogger.Log(LoggingLevel.FATAL, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates a transaction status request
        /// </summary>
        /// <returns>Request ready to be sent to the terminal</returns>
        public SaleToPOIRequest ConstructGetTransactionRequest()
        {
            try
            {
                // The request names no particular transaction, so the header's fresh ServiceID
                // belongs to this status query alone.
                var request = DefaultRequest();
                request.MessageHeader.MessageCategory = MessageCategoryType.TransactionStatus;
                // Receipts are requested for both cashier and customer, and the reprint flag asks
                // the terminal to include them in its response.
                request.MessagePayload = new TransactionStatusRequest
                {
                    DocumentQualifier = new[] {
                    DocumentQualifierType.CashierReceipt,
                    DocumentQualifierType.CustomerReceipt
                },
                    ReceiptReprintFlag = true
                };
                return request;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates a transaction cancel request referencing the last service ID
        /// </summary>
        /// <returns>Request ready to be sent to the terminal</returns>
        public SaleToPOIRequest ConstructCancelRequest()
        {
            try
            {
                // Must be read before DefaultRequest runs, because that call replaces
                // LastServiceId with a new ID for the abort message itself, and the abort would
                // then point at itself.
                var serviceId = LastServiceId;


                var request = DefaultRequest();
                request.MessageHeader.MessageCategory = MessageCategoryType.Abort;
                // The abort always refers to a Payment-category message with the given SaleID and
                // ServiceID; if no request has been built yet on this instance, serviceId is null.
                request.MessagePayload = new AbortRequest
                {
                    AbortReason = "MerchantAbort",

                    MessageReference = new MessageReference
                    {
                        SaleID = SaleId,
            
                        ServiceID = serviceId,
                        MessageCategory = MessageCategoryType.Payment
                    }
                };
                return request;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates a print request
        /// </summary>
        public SaleToPOIRequest ConstructPrintRequest(List<ReceiptLine> receipt)
        {
            // Printing is a Device-class message rather than the Service class set by
            // DefaultRequest, so both class and category are replaced.
            var request = DefaultRequest();
            request.MessageHeader.MessageClass = MessageClassType.Device;
            request.MessageHeader.MessageCategory = MessageCategoryType.Print;

            // The output array is sized to the receipt line count and filled by index below. An
            // empty list sends an empty array, and a null list throws before anything is built.
            request.MessagePayload = new PrintRequest
            {
                PrintOutput = new PrintOutput
                {
                    DocumentQualifier = DocumentQualifierType.CashierReceipt,
                    ResponseMode = ResponseModeType.PrintEnd,
                    OutputContent = new OutputContent
                    {
                        OutputFormat = OutputFormatType.Text,
                        OutputText = new OutputText[receipt.Count]
                    }
                }
            };

            // When padding is enabled, every space becomes "&nbsp;". This way runs of spaces used
            // for column alignment are kept by the terminal rather than collapsed.
            var shouldSpace = settingsService.GetValueBool(SettingType.AddHTMLSpaceInReceipt);
            for (var i = 0; i < receipt.Count; i++)
            {
                var line = receipt[i];

                // Zero is the enum's default value, used for every non-bold line; only
                // TextWeight.BOLD switches it to Bold.
                CharacterStyleType printWeight = 0;
                if (line.TextWeight.Equals(TextWeight.BOLD))
                {
                    printWeight = CharacterStyleType.Bold;
                }

                // Width stays single unless the size case below doubles it, so only LARGE and BIG
                // lines change width.
                var printHeight = CharacterHeightType.SingleHeight;
                var printWidth = CharacterWidthType.SingleWidth;

                switch (line.TextSize)
                {
                    // SMALL prints at half height. LARGE and BIG print at both double height
                    // and double width. Every other size uses single height and single width.
                    case TextSize.SMALL:
                        printHeight = CharacterHeightType.HalfHeight;
                        break;
                    case TextSize.LARGE:
                    case TextSize.BIG:
                        printHeight = CharacterHeightType.DoubleHeight;
                        printWidth = CharacterWidthType.DoubleWidth;
                        break;
                    default:
                        printHeight = CharacterHeightType.SingleHeight;
                        break;
                }


                ((PrintRequest)request.MessagePayload).PrintOutput.OutputContent.OutputText[i] = new OutputText
                {
                    Alignment = AlignmentType.Left,
                    Text = shouldSpace ? line.Line.Replace(" ", "&nbsp;") : line.Line,
                    CharacterStyle = printWeight,
                    CharacterHeight = printHeight,
                    CharacterWidth = printWidth,
                };
            }

            return request;
        }

        /// <summary>
        /// Creates a request to run a 'Z' report on the terminal
        /// </summary>
        public SaleToPOIRequest ConstructZReportRequest()
        {
            // A Z report is requested as a sale reconciliation, which closes the totals on the
            // terminal.
            var request = DefaultRequest();

            request.MessageHeader.MessageCategory = MessageCategoryType.Reconciliation;
            request.MessagePayload = new ReconciliationRequest
            {
                ReconciliationType = ReconciliationType.SaleReconciliation
            };
            return request;
        }

        /// <summary>
        /// Creates a request to run a 'X' report on the terminal
        /// </summary>
        public SaleToPOIRequest ConstructXReportRequest()
        {
            // An X report reads the current totals without closing them, filtered to the
            // configured terminal ID.
            var request = DefaultRequest();

            request.MessageHeader.MessageCategory = MessageCategoryType.GetTotals;
            request.MessagePayload = new GetTotalsRequest
            {
                TotalFilter = new TotalFilter
                {
                    POIID = TerminalId
                }
            };
            return request;
        }

        /// <summary>
        /// Creates a login request
        /// </summary>
        public SaleToPOIRequest ConstructLoginRequest()
        {
            // The login announces the sale software to the terminal, and the cashier language
            // comes from the current UI culture; for example, an English UI sends "en".
            var request = DefaultRequest();


            request.MessageHeader.MessageCategory = MessageCategoryType.Login;
            // DateTime uses local time here, unlike the UTC timestamps the transaction builders
            // put in their sale data.
            request.MessagePayload = new LoginRequest
            {
                DateTime = DateTime.Now,
                SaleSoftware = new SaleSoftware
                {
                    ManufacturerID = settingsService.GetValueString(SettingType.ApplicationManufacturer),
                    ApplicationName = "MelveDex",
                    SoftwareVersion = settingsService.GetValueString(SettingType.Version),
                    CertificationCode = ""
                },
                OperatorLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
            };

            return request;
        }

        /// <summary>
        /// Creates a gift card activate request
        /// </summary>
        /// <returns>Request ready to be sent to the terminal</returns>
        public SaleToPOIRequest ActivateGiftCardRequest(GiftCardRequest requestData)
        {
            // The activate, add-value and deactivate builders leave the header category at the
            // StoredValue default set by DefaultRequest, which matches their StoredValueRequest
            // payloads.
            var request = DefaultRequest();
            request.MessagePayload = new StoredValueRequest
            {
                SaleData = new SaleData
                {
                    SaleTransactionID = new TransactionIdentification
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = DateTime.Now.ToUniversalTime()
                    }
                },
                // transaction info
                StoredValueData = new[]
                {
                    new StoredValueData()
                    {
                        // Activate loads the card with the initial TotalAmount in the given
                        // currency.
                        StoredValueTransactionType = StoredValueTransactionType.Activate,
                        StoredValueAccountID = new StoredValueAccountID
                        {
                            StoredValueAccountType = StoredValueAccountType.GiftCard,
                            IdentificationType = IdentificationType.PAN,
                            EntryMode = EntryMode,
                            StoredValueID = GiftCardNumber
                        },
                        ItemAmount = requestData.AmountBreakdown.TotalAmount,
                        Currency = requestData.AmountBreakdown.CurrencyCode.ToString(),

                    },
                }

            };

            return request;
        }

        /// <summary>
        /// Creates a gift card add value request
        /// </summary>
        /// <returns>Request ready to be sent to the terminal</returns>
        public SaleToPOIRequest AddValueGiftCardRequest(GiftCardRequest requestData)
        {
            var request = DefaultRequest();

            request.MessagePayload = new StoredValueRequest
            {
                SaleData = new SaleData
                {
                    SaleTransactionID = new TransactionIdentification
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = DateTime.Now.ToUniversalTime()

                    }
                },
                // transaction info
                StoredValueData = new[]
                {
                    new StoredValueData
                    {
                        // Load adds TotalAmount to an existing card balance; the rest of the
                        // request matches activation.
                        StoredValueTransactionType = StoredValueTransactionType.Load,
                        StoredValueAccountID = new StoredValueAccountID
                        {
                            StoredValueAccountType = StoredValueAccountType.GiftCard,
                            IdentificationType = IdentificationType.PAN,
                            EntryMode = EntryMode,
                            StoredValueID = GiftCardNumber
                        },
                        ItemAmount = requestData.AmountBreakdown.TotalAmount,
                        Currency = requestData.AmountBreakdown.CurrencyCode.ToString(),
                    },
                }

            };
            return request;
        }

        /// <summary>
        /// Creates a gift card balance request
        /// </summary>
        /// <returns>Request ready to be sent to the terminal</returns>
        public SaleToPOIRequest GiftCardBalanceRequest(GiftCardRequest requestData)
        {
            var request = DefaultRequest();
            // Balance inquiry sends only the gift card account details, with no amount and no sale
            // data.
            request.MessageHeader.MessageCategory = MessageCategoryType.BalanceInquiry;
            request.MessagePayload = new BalanceInquiryRequest
            {
                PaymentAccountReq = new PaymentAccountReq
                {
                    PaymentInstrumentData = new PaymentInstrumentData
                    {
                        PaymentInstrumentType = PaymentInstrumentType.StoredValue,
                        StoredValueAccountID = new StoredValueAccountID
                        {
                            StoredValueAccountType = StoredValueAccountType.GiftCard,
                            IdentificationType = IdentificationType.PAN,
                            EntryMode = EntryMode,
                            StoredValueID = GiftCardNumber
                        }
                    },
                }
            };

            return request;
        }

        /// <summary>
        /// Creates a gift card redemption request
        /// </summary>
        /// <returns>Request ready to be sent to the terminal</returns>
        public SaleToPOIRequest CloseGiftCardRequest(GiftCardRequest requestData)
        {
            var request = DefaultRequest();


            // Redeeming a gift card is sent as a Normal payment against the stored-value card; the
            // redemptionType entry set to "cashback" in the acquirer data marks it as a redemption
            // rather than a purchase.
            request.MessageHeader.MessageCategory = MessageCategoryType.Payment;
            request.MessagePayload = new PaymentRequest()
            {
                SaleData = new SaleData
                {
                    SaleTransactionID = new TransactionIdentification
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = DateTime.Now.ToUniversalTime()

                    },
                    SaleToAcquirerData = new SaleToAcquirerData
                    {
                        AdditionalData = new Dictionary<string, string>
                        {
                            {"redemptionType", "cashback"}
                        }
                    }
                },
                PaymentTransaction = new PaymentTransaction
                {
                    AmountsReq = new AmountsReq
                    {
                        Currency = requestData.AmountBreakdown.CurrencyCode.ToString(),
                        RequestedAmount = requestData.AmountBreakdown.TotalAmount,
                    }
                },
                PaymentData = new PaymentData
                {
                    PaymentType = PaymentType.Normal,
                    PaymentInstrumentData = new PaymentInstrumentData
                    {
                        PaymentInstrumentType = PaymentInstrumentType.StoredValue,
                        StoredValueAccountID = new StoredValueAccountID
                        {
                            StoredValueAccountType = StoredValueAccountType.GiftCard,
                            IdentificationType = IdentificationType.PAN,
                            EntryMode = EntryMode,
                            StoredValueID = GiftCardNumber
                        }
                    },
                }

            };

            return request;
        }

        /// <summary>
        /// Creates a gift card deactivate request
        /// </summary>
        /// <returns>Request ready to be sent to the terminal</returns>
        public SaleToPOIRequest DeactivateGiftCardRequest(GiftCardRequest requestData)
        {
            var request = DefaultRequest();


            // Deactivation reuses the stored-value shape, and TotalAmount is sent as the item
            // amount to unload.
            request.MessagePayload = new StoredValueRequest
            {
                SaleData = new SaleData
                {
                    SaleTransactionID = new TransactionIdentification
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = DateTime.Now.ToUniversalTime()
                    }
                },
                StoredValueData = new[]
                {
                    new StoredValueData()
                    {
                        // Unload removes value from the card, the reverse of Load.
                        StoredValueTransactionType = StoredValueTransactionType.Unload,
                        StoredValueAccountID = new StoredValueAccountID
                        {
                            StoredValueAccountType = StoredValueAccountType.GiftCard,
                            IdentificationType = IdentificationType.PAN,
                            EntryMode = EntryMode,
                            StoredValueID = GiftCardNumber
                        },
                        ItemAmount = requestData.AmountBreakdown.TotalAmount,
                        Currency = requestData.AmountBreakdown.CurrencyCode.ToString(),
                    }

                },

            };

            return request;
        }

        /// <summary>
        /// Creates a default request for all message types containing MessageHeader
        /// </summary>
        /// <returns>Request container with message header only</returns>
        private SaleToPOIRequest DefaultRequest()
        {
            // Each call draws a new eight-digit ServiceID and stores it, which is why the abort
            // builder must read LastServiceId before calling this method.
            LastServiceId = GetRandom8Digits();

            var request = new SaleToPOIRequest();
            // Class Service and category StoredValue are defaults: most builders override the
            // category, and the print builder also overrides the class.
            request.MessageHeader = new MessageHeader
            {
                MessageClass = MessageClassType.Service,
                MessageType = MessageType.Request,
                MessageCategory = MessageCategoryType.StoredValue,
                ServiceID = LastServiceId,
                SaleID = SaleId,
                POIID = TerminalId
            };
            return request;
        }

        /// <summary>
        /// Converts a string in the format of "key1:value1,key2:value2" to a sorted dictionary
        /// </summary>
        /// <param name="additionalId">The additional id string to convert to a dictionary</param>
        private SortedDictionary<string, string> GetAdditionalDataAsDictionary(string additionalId)
        {
            // SortedDictionary keeps the keys in order, so "b:2,a:1" becomes {a:1, b:2} whatever
            // the input order.
            var dict = new SortedDictionary<string, string>();
            foreach (var keyValue in additionalId.Split(',').ToList())
            {
                // Each entry is split at ':'. Only the first two parts are kept, so "k:v:w" maps k
                // to v. An entry with no ':' throws IndexOutOfRangeException, and a repeated key
                // throws ArgumentException from Add.
                dict.Add(keyValue.Split(':')[0], keyValue.Split(':')[1]);
            }

            _pluginLogger.Log(LoggingLevel.TRACE, $"Mapping '{additionalId}' To {dict}");

            return dict;
        }

        /// <summary>
        /// Generate a random 8 digit number
        /// </summary>
        /// <returns>Random 8 digit</returns>
        public static string GetRandom8Digits()
        {
            // Four bytes from the cryptographic generator are read as one unsigned 32-bit number.
            var bytes = new byte[4];
            var rng = RandomNumberGenerator.Create();
            rng.GetBytes(bytes);
            // Taking the remainder by 100000000 limits the value to 0 to 99999999, and D8 pads
            // with leading zeros, so 123 becomes "00000123".
            uint random = BitConverter.ToUInt32(bytes, 0) % 100000000;
            return String.Format("{0:D8}", random);
        }

        /// <summary>
        /// Gets the PSP Reference from the original transaction reference
        /// </summary>
        private string GetPSPReference(string originalReference)
        {
            // A reference containing a dot yields the text after the first dot, so "ABC.123" gives
            // "123" and "A.B.C" gives "B". A reference without a dot is returned unchanged, and a
            // null reference throws NullReferenceException.
            if (originalReference.Split('.').Length > 1)
            {
                //PSP Reference
                return originalReference.Split('.')[1];
            }
            //Original Reference from POI
            return originalReference;
        }
    }
}

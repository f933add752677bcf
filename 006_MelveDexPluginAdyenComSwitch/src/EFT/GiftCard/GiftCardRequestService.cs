/*
 * Builds Adyen Terminal API SaleToPOIRequest messages for gift-card operations: purchase, refund,
 * activation, top-up, balance inquiry, cash-out and deactivation. Every method except
 * PurchaseRequest starts from a fresh message from the base request service's DefaultRequest and
 * then fills in or replaces its payload. PurchaseRequest instead edits a message the caller has
 * already built. Each card block written here marks the account as a gift card identified by PAN,
 * takes its entry mode from the base request service at build time, and uses the SWIPE_GIFT_CARD
 * constant as the stored-value ID. Amounts and currency come from the caller's AmountBreakdown,
 * and sale transaction IDs come from its TransactionId.
 */
using System.Collections.Generic;
using Adyen.Model.Terminal;
using Adyen.Model.TerminalApi;
using MelveDex.Domain.EFT;
using Message = Adyen.Model.TerminalApi.Message;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using TransactionIdentification = Adyen.Model.TerminalApi.TransactionIdentification;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard
{
    internal class GiftCardRequestService : IGiftCardRequestService
    {
        /// <summary>
        /// Supplies the default message skeleton and the card entry mode. GetEntryMode is called
        /// once for each request built and is not cached here.
        /// </summary>
        private readonly IBaseRequestService _baseRequestService;

        /// <summary>
        /// Used as the StoredValueID of every stored-value account block this class produces, in
        /// all seven request builders.
        /// </summary>
        private const string SWIPE_GIFT_CARD = "xxxxxxxxxxxxxxxxxxx";

        public GiftCardRequestService(IBaseRequestService baseRequestService)
        {
            _baseRequestService = baseRequestService;
        }

        /// <summary>
        /// Overwrites the PaymentData of a message the caller already built, so any payment data
        /// set earlier is discarded. The payload must already be a PaymentRequest, or the cast
        /// throws InvalidCastException. The same message instance is returned, with its amount,
        /// sale data and header left as they were.
        /// </summary>
        public Message.SaleToPOIRequest PurchaseRequest(PurchaseRequest purchaseRequest, Message.SaleToPOIRequest request)
        {
            ((PaymentRequest) request.MessagePayload).PaymentData = new PaymentData()
            {                                      
                PaymentInstrumentData = new PaymentInstrumentData()
                {
                    StoredValueAccountID = new StoredValueAccountID()
                    {
                      EntryMode = _baseRequestService.GetEntryMode(),   
                      StoredValueAccountType = StoredValueAccountType.GiftCard,
                      IdentificationType = IdentificationType.PAN,
                      StoredValueID =  SWIPE_GIFT_CARD
                      },
                     PaymentInstrumentType = PaymentInstrumentType.StoredValue
                    }
                };

           return request; 
        }

        /// <summary>
        /// Starts from DefaultRequest and attaches gift-card refund payment data only when the
        /// refund's tender is GiftCard. For any other tender the message is returned exactly as
        /// DefaultRequest produced it. The cast throws InvalidCastException if the default payload
        /// is not a PaymentRequest. No amount is set here.
        /// </summary>
        public Message.SaleToPOIRequest Refund(RefundRequest refundRequest)
        {
            Message.SaleToPOIRequest request = _baseRequestService.DefaultRequest();

            if(refundRequest.TenderType == TenderType.GiftCard)
            {
                ((PaymentRequest) request.MessagePayload).PaymentData = new PaymentData()
                {
                    PaymentType = PaymentType.Refund,
                    PaymentInstrumentData = new PaymentInstrumentData()
                        {
                        PaymentInstrumentType =  PaymentInstrumentType.StoredValue,
                        StoredValueAccountID = new StoredValueAccountID()
                        {
                          StoredValueAccountType = StoredValueAccountType.GiftCard,
                          IdentificationType = IdentificationType.PAN,
                          EntryMode = _baseRequestService.GetEntryMode(),
                          StoredValueID = SWIPE_GIFT_CARD
                        }
                    }
                };
            }

            return request;
        }

        /// <summary>
        /// Replaces the default payload with a StoredValueRequest that holds one Activate entry for
        /// the full TotalAmount. The header keeps whatever DefaultRequest set, unlike the balance
        /// and close builders, which reassign MessageCategory.
        /// </summary>
        public Message.SaleToPOIRequest ActivateGiftCardRequest(GiftCardRequest requestData)
        {
            Message.SaleToPOIRequest request = _baseRequestService.DefaultRequest();

            // The sale timestamp is the current local time converted to UTC at build time. The
            // currency is the string form of the AmountBreakdown's CurrencyCode.
            request.MessagePayload = new StoredValueRequest
            {
                SaleData = new SaleData
                {
                    SaleTransactionID = new TransactionIdentification
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = System.DateTime.Now.ToUniversalTime()
                    },                   
                },
                StoredValueData = new[]
                {
                    new StoredValueData()
                    {
                       // For example, a TotalAmount of 25.00 whose CurrencyCode prints as "EUR" is
                       // sent as ItemAmount 25.00 and Currency "EUR".
                       StoredValueTransactionType = StoredValueTransactionType.Activate,
                       StoredValueAccountID =  new StoredValueAccountID()
                        {
                            StoredValueAccountType = StoredValueAccountType.GiftCard,
                            IdentificationType = IdentificationType.PAN,
                            EntryMode = _baseRequestService.GetEntryMode(),
                            StoredValueID = SWIPE_GIFT_CARD
                        },
                        ItemAmount = requestData.AmountBreakdown.TotalAmount,
                        Currency = requestData.AmountBreakdown.CurrencyCode.ToString()
                    }
                }
            };

            return request;
        }

        /// <summary>
        /// Identical in shape to ActivateGiftCardRequest. The only difference is the Load
        /// transaction type, and the amount and currency are taken the same way.
        /// </summary>
        public Message.SaleToPOIRequest AddValueGiftCardRequest(GiftCardRequest requestData)
        {
            Message.SaleToPOIRequest request = _baseRequestService.DefaultRequest();

            request.MessagePayload = new StoredValueRequest
            {
                SaleData = new SaleData
                {
                    SaleTransactionID = new TransactionIdentification
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = System.DateTime.Now.ToUniversalTime()
                    }
                },
                StoredValueData = new[]
                {
                    new StoredValueData()
                    {
                     // Load is the single field that distinguishes this entry from the activation
                     // and deactivation entries.
                     StoredValueTransactionType = StoredValueTransactionType.Load,
                     StoredValueAccountID = new StoredValueAccountID()
                        {
                            StoredValueAccountType = StoredValueAccountType.GiftCard,
                            IdentificationType = IdentificationType.PAN,
                            EntryMode = _baseRequestService.GetEntryMode(),
                            StoredValueID = SWIPE_GIFT_CARD

                     },
                     ItemAmount = requestData.AmountBreakdown.TotalAmount,
                     Currency = requestData.AmountBreakdown.CurrencyCode.ToString()
                    }
                }
            };

            return request;
        }

        /// <summary>
        /// The balance inquiry carries only the card identification block. No amount, currency or
        /// sale transaction ID is sent.
        /// </summary>
        public Message.SaleToPOIRequest GiftCardBalanceRequest(GiftCardRequest requestData)
        {
            Message.SaleToPOIRequest request =  _baseRequestService.DefaultRequest();
            // The category is switched to BalanceInquiry to agree with the BalanceInquiryRequest
            // payload attached below.
            request.MessageHeader.MessageCategory = MessageCategoryType.BalanceInquiry;  

            request.MessagePayload = new BalanceInquiryRequest()
            {
                PaymentAccountReq  = new PaymentAccountReq()
                {
                  PaymentInstrumentData = new PaymentInstrumentData()
                  {
                    PaymentInstrumentType = PaymentInstrumentType.StoredValue,
                    StoredValueAccountID = new StoredValueAccountID()
                    {
                        StoredValueAccountType = StoredValueAccountType.GiftCard,
                        IdentificationType = IdentificationType.PAN,
                        EntryMode = _baseRequestService.GetEntryMode(),
                        StoredValueID = SWIPE_GIFT_CARD
                    }
                  }
                }
            };

            return request;
        }

        /// <summary>
        /// Spends card value through a normal payment for the full TotalAmount, not through a
        /// stored-value operation. The acquirer data tells the terminal to treat the redemption as
        /// cashback.
        /// </summary>
        public Message.SaleToPOIRequest CloseGiftCardRequest(GiftCardRequest requestData)
        {
           Message.SaleToPOIRequest request = _baseRequestService.DefaultRequest();
            // Set to Payment so that the header agrees with the PaymentRequest that replaces the
            // default payload.
            request.MessageHeader.MessageCategory = MessageCategoryType.Payment;

            // The whole payload is replaced, so nothing DefaultRequest placed in it survives. The
            // only additional-data entry sent is redemptionType with the value cashback.
            request.MessagePayload = new PaymentRequest()
            {
                SaleData = new SaleData()
                {
                    SaleTransactionID = new TransactionIdentification()
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = System.DateTime.Now.ToUniversalTime()
                    },
                    SaleToAcquirerData = new Adyen.Model.Terminal.SaleToAcquirerData()
                    {
                        AdditionalData = new Dictionary<string, string>()
                        {
                            { "redemptionType", "cashback"}
                        }
                    }
                },
                PaymentTransaction = new PaymentTransaction()
                {
                      AmountsReq = new AmountsReq()
                      {
                       Currency =  requestData.AmountBreakdown.CurrencyCode.ToString(),
                       RequestedAmount = requestData.AmountBreakdown.TotalAmount
                      }
                },
                PaymentData = new PaymentData()
                {
                    PaymentType = PaymentType.Normal,
                    PaymentInstrumentData = new PaymentInstrumentData()
                    {
                       PaymentInstrumentType = PaymentInstrumentType.StoredValue,
                       StoredValueAccountID = new StoredValueAccountID()
                       {
                             StoredValueAccountType = StoredValueAccountType.GiftCard,
                             IdentificationType = IdentificationType.PAN,
                             EntryMode = _baseRequestService.GetEntryMode(),
                             StoredValueID = SWIPE_GIFT_CARD
                       }
                    }
                }
            };


            return request;
        }

        /// <summary>
        /// Sends an Unload for the full TotalAmount and is otherwise shaped like the activation and
        /// top-up requests.
        /// </summary>
        public Message.SaleToPOIRequest DeactivateGiftCardRequest(GiftCardRequest requestData)
        {
            Message.SaleToPOIRequest request = _baseRequestService.DefaultRequest();

            request.MessagePayload = new StoredValueRequest
            {
                SaleData = new SaleData
                {
                    SaleTransactionID = new TransactionIdentification
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = System.DateTime.Now.ToUniversalTime()
                    },                  
                },
                StoredValueData = new[]
                {
                    new StoredValueData()
                    {
                        // Unload is the only field that differs from AddValueGiftCardRequest.
                        StoredValueTransactionType = StoredValueTransactionType.Unload,
                        StoredValueAccountID  = new StoredValueAccountID()
                        {
                           StoredValueAccountType = StoredValueAccountType.GiftCard,
                           IdentificationType = IdentificationType.PAN,
                           EntryMode = _baseRequestService.GetEntryMode(),
                           StoredValueID = SWIPE_GIFT_CARD
                        },
                        ItemAmount = requestData.AmountBreakdown.TotalAmount,
                        Currency = requestData.AmountBreakdown.CurrencyCode.ToString()
                    }
                }
            };

            return request;
        }
    }
}

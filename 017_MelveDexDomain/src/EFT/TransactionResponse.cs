/*
 * Models the result of an EFT transaction: identifiers, card, status and result codes, amounts,
 * verification data, receipts, signature and token. The parameterless constructor gives every
 * member a non-null default. Each request-specific constructor chains to it, then copies request
 * data through the BaseRequest constructor, then sets TransactionType and, for void and
 * finalize-pre-auth, the card details. ToString and PrettyPrint render the whole tree and handle
 * null lists and null nested objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveDex.Domain.EFT.Token;

namespace MelveDex.Domain.EFT
{
    public class TransactionResponse
    {
        public TransactionIdentification Ids { get; set; }
        public CardDetails CardDetails { get; set; }
        public AuthorizationStatus AuthorizationStatus { get; set; }
        public ResultCode ResultCode { get; set; }
        public AmountBreakdown AmountBreakdown { get; set; }
        public string EftMessage { get; set; }
        public EFTVerificationMethod VerificationMethod { get; set; }
        public List<Verification> VerificationInfo { get; set; }
        public List<AdditionalData> AdditionalData { get; set; }
        public Receipt CustomerReceipt { get; set; }
        public Receipt MerchantReceipt { get; set; }
        public List<Receipt> AdditionalReceipts { get; set; }
        public TenderType TenderType { get; set; }
        public TransactionType TransactionType { get; set; }
        public Signature CustomerSignature { get; set; }
        public string Token { get; set; }
        public TokenData TokenData { get; set; }

        public TransactionResponse()
        {
            Ids = new TransactionIdentification();
            CardDetails = new CardDetails();
            AuthorizationStatus = AuthorizationStatus.None;
            // ResultCode starts as Success and AuthorizationStatus as None, so a response reports
            // Success until some code assigns another result.
            ResultCode = ResultCode.Success;
            AmountBreakdown = new AmountBreakdown();
            EftMessage = string.Empty;
            VerificationMethod = EFTVerificationMethod.Unknown;
            VerificationInfo = new List<Verification>();
            AdditionalData = new List<AdditionalData>();
            CustomerReceipt = new Receipt(ReceiptType.Customer);
            MerchantReceipt = new Receipt(ReceiptType.Merchant);
            AdditionalReceipts = new List<Receipt>();
            TenderType = TenderType.Unknown;
            CustomerSignature = new Signature();
            TransactionType = TransactionType.Unknown;
            Token = string.Empty;
            TokenData = new TokenData();
        }

        /// <summary>
        /// Copies the transaction and order IDs, the seven amount fields one by one, the tender
        /// type, the additional data and the token. The amounts go into this response's own
        /// AmountBreakdown, so later edits to the request's amounts do not show here.
        /// AdditionalData and TokenData are assigned by reference and stay shared with the request.
        /// A null request or request.AmountBreakdown throws.
        /// </summary>
        public TransactionResponse(BaseRequest request) : this()
        {
            Ids.TransactionId = request.TransactionId;
            Ids.MerchantOrderId = request.MerchantOrderId;

            AmountBreakdown.TotalAmount = request.AmountBreakdown.TotalAmount;
            AmountBreakdown.TipAmount = request.AmountBreakdown.TipAmount;
            AmountBreakdown.CashbackAmount = request.AmountBreakdown.CashbackAmount;
            AmountBreakdown.TaxAmount = request.AmountBreakdown.TaxAmount;
            AmountBreakdown.PointAmount = request.AmountBreakdown.PointAmount;
            AmountBreakdown.SurchargeAmount = request.AmountBreakdown.SurchargeAmount;
            AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;

            TenderType = request.TenderType;
            AdditionalData = request.AdditionalData;

            Token = request.Token;
            TokenData = request.TokenData;
        }

        /// <summary>
        /// The cast selects the BaseRequest constructor. Without it, the call would resolve to this
        /// same constructor, which C# rejects.
        /// </summary>
        public TransactionResponse(PurchaseRequest request) : this((BaseRequest)request)
        {
            TransactionType = TransactionType.Purchase;
        }

        public TransactionResponse(RefundRequest request) : this((BaseRequest)request)
        {
            TransactionType = TransactionType.Refund;
        }

        /// <summary>
        /// Four card fields are copied from the request, so the response names the card of the
        /// transaction being voided, and all other card fields keep their defaults.
        /// </summary>
        public TransactionResponse(VoidRequest request) : this((BaseRequest)request)
        {
            TransactionType = TransactionType.Void;
            CardDetails.CardIssuer = request.CardDetails.CardIssuer;
            CardDetails.CardIssuerId = request.CardDetails.CardIssuerId;
            CardDetails.CardNumber = request.CardDetails.CardNumber;
            CardDetails.CardExpiryDate = request.CardDetails.CardExpiryDate;
        }

        public TransactionResponse(FinalizePreAuthRequest request) : this((BaseRequest)request)
        {
            TransactionType = TransactionType.FinalizePreAuth;
            CardDetails.CardIssuer = request.CardDetails.CardIssuer;
            CardDetails.CardIssuerId = request.CardDetails.CardIssuerId;
            CardDetails.CardNumber = request.CardDetails.CardNumber;
            CardDetails.CardExpiryDate = request.CardDetails.CardExpiryDate;
        }
        
        /// <summary>
        /// Skips the BaseRequest path and takes only the transaction ID, the token data and the
        /// amounts. TokenData and AmountBreakdown are the request's own objects, so a change made
        /// through either object shows in both. TransactionType stays Unknown and MerchantOrderId
        /// stays empty.
        /// </summary>
        public TransactionResponse(TokenRequest request) : this()
        {
            Ids.TransactionId = request.TransactionId;
            TokenData = request.TokenData;
            AmountBreakdown = request.AmountBreakdown;
        }

        /// <summary>
        /// Null lists are replaced by empty ones before string.Join, so a cleared list prints as
        /// empty instead of throwing. Each list item prints through its own ToString, joined by
        /// commas with no spaces.
        /// </summary>
        public override string ToString()
        {
            return $"[TransactionResponse: " +
                   $"Ids={Ids}; " +
                   $"CardDetails={CardDetails}; " +
                   $"AuthorizationStatus={AuthorizationStatus}; " +
                   $"ResultCode={ResultCode}; " +
                   $"AmountBreakdown={AmountBreakdown}; " +
                   $"EftMessage={EftMessage}; " +
                   $"VerificationMethod={VerificationMethod}; " +
                   $"VerificationInfo={string.Join(",", VerificationInfo ?? new List<Verification>())}; " +
                   $"AdditionalData={string.Join(",", AdditionalData ?? new List<AdditionalData>())}; " +
                   $"CustomerReceipt={CustomerReceipt}; " +
                   $"MerchantReceipt={MerchantReceipt}; " +
                   $"AdditionalReceipts={string.Join(",", AdditionalReceipts ?? new List<Receipt>())}; " +
                   $"TenderType={TenderType}; " +
                   $"CustomerSignature={CustomerSignature}; " +
                   $"TransactionType={TransactionType}; " +
                   $"Token={Token}; " +
                   $"TokenData={TokenData}]";
        }


        /// <summary>
        /// Ids, CardDetails, AmountBreakdown and TokenData use their multi-line PrettyPrint, while
        /// the receipts, the signature and the list items still print with ToString.
        /// </summary>
        public string PrettyPrint()
        {
            return $"[TransactionResponse: \n" +
                   $"   Ids={Ids?.PrettyPrint()}; \n" +
                   $"   CardDetails={CardDetails?.PrettyPrint()}; \n" +
                   $"   AuthorizationStatus={AuthorizationStatus}; \n" +
                   $"   ResultCode={ResultCode}; \n" +
                   $"   AmountBreakdown={AmountBreakdown?.PrettyPrint()}; \n" +
                   $"   EftMessage={EftMessage}; \n" +
                   $"   VerificationMethod={VerificationMethod}; \n" +
                   $"   VerificationInfo={string.Join(",", VerificationInfo ?? new List<Verification>())}; \n" +
                   $"   AdditionalData={string.Join(",", AdditionalData ?? new List<AdditionalData>())}; \n" +
                   $"   CustomerReceipt={CustomerReceipt}; \n" +
                   $"   MerchantReceipt={MerchantReceipt}; \n" +
                   $"   AdditionalReceipts={string.Join(",", AdditionalReceipts ?? new List<Receipt>())}; \n" +
                   $"   TenderType={TenderType}; \n" +
                   $"   CustomerSignature={CustomerSignature}; \n" +
                   $"   TransactionType={TransactionType}; \n" +
                   $"   Token={Token}; \n" +
                   $"   TokenData={TokenData?.PrettyPrint()}]";
        }
    }
}

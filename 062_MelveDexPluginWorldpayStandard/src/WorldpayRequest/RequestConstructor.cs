/*
 * Turns domain EFT requests into request objects whose ToString produces the newline-separated
 * "key=value" text for the payment terminal. RequestConstructor keeps no state: each method picks
 * a code from TransactionType and copies ids, amounts and card details into a new object. Each
 * subclass of WorldpayBaseRequest overrides ToString to choose which numbered keys appear and in
 * what order, always ending with "99=" and the shared endOfMessage value. Callers first build an
 * object here and then call ToString to get the message; CreateVoiceAuthenticationRequestString
 * does both steps in one call.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Globalization;

namespace MelveDex.Plugin.Worldpay.Standard.WorldpayRequest
{
    /// <summary>
    /// Every method returns a fresh object, so one instance can be reused across calls.
    /// AmountBreakdown is always dereferenced directly and must be non-null, while OriginalIds and
    /// CardDetails are read with ?. and may be missing.
    /// </summary>
    class RequestConstructor
    {
        /// <summary>
        /// Builds a sale with the request's own TransactionId and total amount, rendered by the
        /// base ToString as keys 1, 2, 3 and 99.
        /// </summary>
        public WorldpayBaseRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest)
        {
            return
                new WorldpayBaseRequest()
                {
                    TransactionType = TransactionType.Sale,
                    TransactionId = purchaseRequest.TransactionId,
                    TransAmount = purchaseRequest.AmountBreakdown.TotalAmount
                    ,TransactionCurrency = purchaseRequest.AmountBreakdown.CurrencyCode
                };
        }

        public WorldpayBaseRequest CreateRefundRequest(RefundRequest refundRequest)
        {
            return
                new WorldpayBaseRequest()
                {
                    TransactionType = TransactionType.Refund,
                    TransactionId = refundRequest.TransactionId,
                    TransAmount = refundRequest.AmountBreakdown.TotalAmount,
                    TransactionCurrency = refundRequest.AmountBreakdown.CurrencyCode
                };
        }

        /// <summary>
        /// A void refers back to the original payment through its EFT id (key 13) and card details
        /// (keys 5 and 6). If OriginalIds or CardDetails is null, the matching properties become
        /// null and render as an empty value after "=".
        /// </summary>
        public WorldpayVoidRequest CreateVoidRequest(VoidRequest voidRequest)
        {
            var worldpayVoidRequest =
                new WorldpayVoidRequest()
                {
                    TransactionType = TransactionType.Cancel,
                    TransactionId = voidRequest.TransactionId,
                    EFTTransactionId = voidRequest.OriginalIds?.EFTTransactionId,
                    MaskedCardNumber = voidRequest.CardDetails?.CardNumber,
                    CardExpiryDate = voidRequest.CardDetails?.CardExpiryDate
                };

            // Both a null and an empty expiry are replaced with "0101", so key 6 is never sent
            // blank.
            if (string.IsNullOrEmpty(voidRequest.CardDetails?.CardExpiryDate))
            {
                worldpayVoidRequest.CardExpiryDate = "0101";
            }

            return worldpayVoidRequest;
        }

        /// <summary>
        /// Unlike CreatePurchaseRequest, no currency is copied, so TransactionCurrency keeps the
        /// enum's default value.
        /// </summary>
        public WorldpayBaseRequest CreatePreAuthRequest(PurchaseRequest purchaseRequest)
        {
            return
                new WorldpayBaseRequest()
                {
                    TransactionType = TransactionType.PreAuth,
                    TransactionId = purchaseRequest.TransactionId,
                    TransAmount = purchaseRequest.AmountBreakdown.TotalAmount
                };
        }

        /// <summary>
        /// Both ids come from OriginalIds rather than from the new request, so the completion names
        /// the pre-authorisation it settles. If OriginalIds is null, TransactionId is null and
        /// ToString falls back to a time-based id.
        /// </summary>
        public WorldPayPreAuthConfirmationRequest CreatePreAuthConfirmationRequest(FinalizePreAuthRequest preAuthRequest)
        {
            var worldPayPreAuthRequest =
                new WorldPayPreAuthConfirmationRequest()
                {
                    TransactionType = TransactionType.PreAuthCompletion,
                    TransactionId = preAuthRequest.OriginalIds?.TransactionId,
                    EFTTransactionId = preAuthRequest.OriginalIds?.EFTTransactionId,
                    TransAmount = preAuthRequest.AmountBreakdown.TotalAmount,
                    MaskedCardNumber = preAuthRequest.CardDetails?.CardNumber,
                    CardExpiryDate = preAuthRequest.CardDetails?.CardExpiryDate
                };

            // Same expiry rule as the void: a missing or empty expiry becomes "0101".
            if (string.IsNullOrEmpty(preAuthRequest.CardDetails?.CardExpiryDate))
            {
                worldPayPreAuthRequest.CardExpiryDate = "0101";
            }

            return worldPayPreAuthRequest;
        }

        /// <summary>
        /// Cancelling a pre-authorisation reuses the completion type "2" with TransAmount set to 0,
        /// so ToString emits "3=0". It therefore differs from CreatePreAuthConfirmationRequest only
        /// in its input type and in the amount.
        /// </summary>
        public WorldPayPreAuthConfirmationRequest CreatePreAuthCancelRequest(VoidRequest preAuthRequest)
        {
            var worldpayVoidRequest =
                new WorldPayPreAuthConfirmationRequest()
                {
                    TransactionType = TransactionType.PreAuthCompletion,
                    TransactionId = preAuthRequest.OriginalIds?.TransactionId,
                    EFTTransactionId = preAuthRequest.OriginalIds?.EFTTransactionId,
                    TransAmount = 0,
                    MaskedCardNumber = preAuthRequest.CardDetails?.CardNumber,
                    CardExpiryDate = preAuthRequest.CardDetails?.CardExpiryDate
                };

            if (string.IsNullOrEmpty(preAuthRequest.CardDetails?.CardExpiryDate))
            {
                worldpayVoidRequest.CardExpiryDate = "0101";
            }

            return worldpayVoidRequest;
        }

        /// <summary>
        /// The stored card token goes into key 19. The request's TransactionId is printed without
        /// the timestamp fallback, so a null id renders as "1=".
        /// </summary>
        public WorldPayTokenSaleRequest CreateTokenPurchaseRequest(PurchaseRequest purchaseRequest)
        {
            return new WorldPayTokenSaleRequest()
            {
                TransactionType = TransactionType.TokenSale,
                TransactionId = purchaseRequest.TransactionId,
                TransAmount = purchaseRequest.AmountBreakdown.TotalAmount,
                Token = purchaseRequest.Token,
                TransactionCurrency = purchaseRequest.AmountBreakdown.CurrencyCode
            };
        }

        /// <summary>
        /// Token refunds carry the original EFT id in key 13 as well as the token in key 19.
        /// </summary>
        public WorldPayTokenRefundRequest CreateTokenRefundRequest(RefundRequest purchaseRequest)
        {
            return new WorldPayTokenRefundRequest()
            {
                TransactionType = TransactionType.TokenRefund,
                TransactionId = purchaseRequest.TransactionId,
                EFTTransactionId = purchaseRequest.OriginalIds?.EFTTransactionId,
                TransAmount = purchaseRequest.AmountBreakdown.TotalAmount,
                Token = purchaseRequest.Token,
                TransactionCurrency = purchaseRequest.AmountBreakdown.CurrencyCode
            };
        }

        /// <summary>
        /// Passes the caller's id straight through. A null or empty id makes ToString substitute a
        /// time-based id.
        /// </summary>
        public WorldpayGetLastTransactionRequest CreateGetLastTransactionRequest(string transactionId)
        {
            return new WorldpayGetLastTransactionRequest()
            {
                TransactionId = transactionId,
                TransactionType = TransactionType.GetLastTransaction
            };
        }

        public WorldpayGetMerchantReceipt CreateGetMerchantReceipt(string transactionId)
        {
            return new WorldpayGetMerchantReceipt()
            {
                TransactionId = transactionId,
                TransactionType = TransactionType.PrintLastMerchantReceipt
            };
        }

        public WorldpayGetCustomerReceipt CreateGetCustomerReceipt(string transactionId)
        {
            return new WorldpayGetCustomerReceipt()
            {
                TransactionId = transactionId,
                TransactionType = TransactionType.PrintLastCuromerReceipt
            };
        }

        /// <summary>
        /// In the "ddmmss" format, "mm" means minutes, so the id is day, minute and second. For
        /// example, 10:27:45 on the 3rd gives "032745". The amount is sent as "3=0".
        /// </summary>
        public WorldpayBaseRequest CreateGetXReportRequest()
        {
            return new WorldpayBaseRequest()
            {
                TransactionType = TransactionType.GetXReport,
                TransactionId = DateTime.Now.ToString("ddmmss"),
                TransAmount = 0.0m
            };
        }

        public WorldpayBaseRequest CreateGetZReportRequest()
        {
            return new WorldpayBaseRequest()
            {
                TransactionType = TransactionType.GetZReport,
                TransactionId = DateTime.Now.ToString("ddmmss"),
                TransAmount = 0.0m
            };
        }

        /// <summary>
        /// The flag is inverted into a status code: true (confirmed) gives "0" and false gives "1",
        /// rendered in key 3.
        /// </summary>
        public WorldPaySignatureVerificationRequest CreateSignatureVerificationRequest(bool signatureConfirmation)
        {
            return new WorldPaySignatureVerificationRequest()
            {
                TransactionType = TransactionType.SignatureVerification,
                VerificationStatus = signatureConfirmation ? "0" : "1"
            };
        }

        /// <summary>
        /// A null or empty authorisation number sends the reject form (status "1", no key 4).
        /// Otherwise it sends status "0" with the number in key 4.
        /// </summary>
        public string CreateVoiceAuthenticationRequestString(string authorisationNumber)
        {
            if (string.IsNullOrEmpty(authorisationNumber))
            {
                return CreateVoiceAuthenticationRejectRequest().ToString();
            }

            return CreateVoiceAuthenticationRequest(authorisationNumber).ToString();
        }

        public WorldPayVoiceAuthenticationRequest CreateVoiceAuthenticationRequest(string authorisationNumber)
        {
            return new WorldPayVoiceAuthenticationRequest()
            {
                TransactionType = TransactionType.VoiceAuthentication,
                VerificationStatus = "0",
                AuthorisationNumber = authorisationNumber
            };
        }

        public WorldPayVoiceAuthenticationRejectRequest CreateVoiceAuthenticationRejectRequest()
        {
            return new WorldPayVoiceAuthenticationRejectRequest()
            {
                TransactionType = TransactionType.VoiceAuthentication,
                VerificationStatus = "1"
            };
        }

        /// <summary>
        /// Status is always "0" here. The amount keeps its decimal scale in key 5, so 10.50m
        /// renders as "10.50".
        /// </summary>
        public WorlPayCashbackConfirmationRequest CreateCashbackConfirmationRequest(decimal cashbackAmount)
        {
            return new WorlPayCashbackConfirmationRequest()
            {
                TransactionType = TransactionType.CashbackConfirmation,
                VerificationStatus = "0",
                CashbackAmount = cashbackAmount
            };
        }
    }

     /// <summary>
     /// Base message shape used directly for sale, refund, pre-auth and reports. Subclasses add
     /// their own properties and rewrite ToString, so a property appears on the wire only if that
     /// subclass's ToString prints it.
     /// </summary>
     class WorldpayBaseRequest
    {
        /// <summary>
        /// Static and non-readonly, so one value is shared by every request type. A change here
        /// alters the "99=" line of every message.
        /// </summary>
        public static string endOfMessage = "0";

        public string TransactionId { get; set; }
        public string EFTTransactionId { get; set; }
        public string TransactionType { get; set; }
        public decimal TransAmount { get; set; }
        public CurrencyCode TransactionCurrency { get; set; }

        /// <summary>
        /// Example: TransactionId "T1", type "0" and amount 12.5m give "1=T1\n2=0\n3=12.5\n99=0".
        /// Invariant culture keeps "." as the decimal separator whatever the thread culture is.
        /// </summary>
        public override string ToString()
        {
            return
                $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
                $"2={ this.TransactionType }\n" +
                $"3={ this.TransAmount.ToString(CultureInfo.InvariantCulture) }\n" +
                $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// Sends no amount key. Card number, expiry and original EFT id fill keys 5, 6 and 13.
    /// </summary>
    class WorldpayVoidRequest : WorldpayBaseRequest
    {
        public string MaskedCardNumber { get; set; }
        public string CardExpiryDate { get; set; }

        public override string ToString()
        {
            return
                $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
                $"2={ this.TransactionType }\n" +
                $"5={ this.MaskedCardNumber }\n" +
                $"6={ this.CardExpiryDate }\n" +
                $"13={ this.EFTTransactionId }\n" +
                $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// The TransactionId declared here hides the base property. Code that holds this object as
    /// WorldpayBaseRequest reads and writes the base one, which this ToString does not print.
    /// </summary>
    class WorldpayGetLastTransactionRequest : WorldpayBaseRequest
    {
        public string TransactionId { get; set; }

        public override string ToString()
        {
            return
               $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
               $"2={ this.TransactionType }\n" +
               $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// Prints only the id, the type and the end marker. The id comes from the base TransactionId.
    /// </summary>
    class WorldpayGetMerchantReceipt : WorldpayBaseRequest
    {
        public override string ToString()
        {
            return
               $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
               $"2={ this.TransactionType }\n" +
               $"99={ endOfMessage }";
        }
    }

    class WorldpayGetCustomerReceipt : WorldpayBaseRequest
    {
        public override string ToString()
        {
            return
               $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
               $"2={ this.TransactionType }\n" +
               $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// Same three-line layout and the same hidden TransactionId as
    /// WorldpayGetLastTransactionRequest.
    /// </summary>
    class WorldpayPingDeviceRequest : WorldpayBaseRequest
    {
        public string TransactionId { get; set; }

        public override string ToString()
        {
            return
               $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
               $"2={ this.TransactionType }\n" +
               $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// Key 3 carries the verification status instead of an amount.
    /// </summary>
    class WorldPaySignatureVerificationRequest : WorldpayBaseRequest
    {
        public string VerificationStatus { get; set; }

        public override string ToString()
        {
            return
                $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
                $"2={ this.TransactionType }\n" +
                $"3={ this.VerificationStatus }\n" +
                $"99={ endOfMessage }";
        }
    }

    class WorldPayVoiceAuthenticationRequest : WorldpayBaseRequest
    {
        public string VerificationStatus { get; set; }
        public string AuthorisationNumber { get; set; }

        public override string ToString()
        {
            return
                $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
                $"2={ this.TransactionType }\n" +
                $"3={ this.VerificationStatus }\n" +
                $"4={ this.AuthorisationNumber }\n" +
                $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// Matches the signature layout: a status in key 3 and no authorisation number.
    /// </summary>
    class WorldPayVoiceAuthenticationRejectRequest : WorldpayBaseRequest
    {
        public string VerificationStatus { get; set; }

        public override string ToString()
        {
            return
                $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
                $"2={ this.TransactionType }\n" +
                $"3={ this.VerificationStatus }\n" +
                $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// Status goes in key 3 and the cashback amount in key 5.
    /// </summary>
    class WorlPayCashbackConfirmationRequest : WorldpayBaseRequest
    {
        public string VerificationStatus { get; set; }
        public decimal CashbackAmount { get; set; }

        public override string ToString()
        {
            return
                $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
                $"2={ this.TransactionType }\n" +
                $"3={ this.VerificationStatus }\n" +
                $"5={ this.CashbackAmount.ToString(CultureInfo.InvariantCulture) }\n" +
                $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// Used for both completion and cancel. Keys 3, 5, 6 and 13 carry the amount, card number,
    /// expiry and original EFT id.
    /// </summary>
    class WorldPayPreAuthConfirmationRequest : WorldpayBaseRequest
    {
        public string MaskedCardNumber { get; set; }
        public string CardExpiryDate { get; set; }

        public override string ToString()
        {
            return
               $"1={ (string.IsNullOrEmpty(this.TransactionId) ? DateTime.Now.ToString("ddmmss") : this.TransactionId) }\n" +
               $"2={ this.TransactionType }\n" +
               $"3={ this.TransAmount.ToString(CultureInfo.InvariantCulture) }\n" +
               $"5={ this.MaskedCardNumber }\n" +
               $"6={ this.CardExpiryDate }\n" +
               $"13={ this.EFTTransactionId }\n" +
               $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// Unlike the other subclasses, key 1 has no time-based fallback.
    /// </summary>
    class WorldPayTokenSaleRequest : WorldpayBaseRequest
    {
        public string Token { get; set; }

        public override string ToString()
        {
            return
                $"1={ this.TransactionId }\n" +
                $"2={ this.TransactionType }\n" +
                $"3={ this.TransAmount.ToString(CultureInfo.InvariantCulture) }\n" +
                $"19={ this.Token }\n" +
                $"99={ endOfMessage }";
        }
    }

    class WorldPayTokenRefundRequest : WorldpayBaseRequest
    {
        public string Token { get; set; }

        public override string ToString()
        {
            return
                $"1={ this.TransactionId }\n" +
                $"2={ this.TransactionType }\n" +
                $"3={ this.TransAmount.ToString(CultureInfo.InvariantCulture) }\n" +
                $"13={ this.EFTTransactionId }\n" +
                $"19={ this.Token }\n" +
                $"99={ endOfMessage }";
        }
    }

    /// <summary>
    /// Does not derive from WorldpayBaseRequest, so it has no id or type keys. Its fixed text ends
    /// with a literal "99=0" and does not read endOfMessage.
    /// </summary>
    class WorlPayCancelRequest
    {
        public override string ToString()
        {
            return
                "cancel\n" +
                "99=0";
        }
    }
}

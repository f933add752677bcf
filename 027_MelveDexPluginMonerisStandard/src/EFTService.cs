/*
 * Runs card transactions, batch reports, card reads and gift card operations against the terminal
 * through the data access layer. Each operation builds a request with the caller's IRequestHandler
 * and sends it with _dal.ProcessRequestAsync. The matching _dal parse method reads the reply, and
 * the IResponseHandler converts the result. Purchase, refund, void, pre-auth and finalize then
 * store the converted response in the recovery vault and make two more round-trips to attach the
 * merchant and customer receipts. Gift card purchase and refund first read the card for its
 * encrypted track 2, and all gift card sends use dedicated _dal calls. The three synchronous gift
 * card methods only build a CVC/CVV prompt.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Moneris.Standard
{
    /// <summary>
    /// Used to perform EFT operations such as Purchase, PreAuth, etc.
    /// </summary>
    internal class EFTService
    {
        /// <summary>
        /// Data access layer used by every operation to send requests and parse each kind of reply.
        /// </summary>
        private readonly IDal _dal;
        /// <summary>
        /// Holds transaction responses so GetLastTransactionAsync can hand the latest one back.
        /// </summary>
        private readonly IRecoveryVaultService _recoveryVaultService;

        /// <summary>
        /// Both dependencies are kept for the object's lifetime; request and response handlers are
        /// passed in per call instead.
        /// </summary>
        internal EFTService(IDal dal, IRecoveryVaultService recoveryVaultService)
        {
            _dal = dal;
            _recoveryVaultService = recoveryVaultService;
        }

        /// <summary>
        /// Sends a purchase request.
        /// </summary>
        /// <param name="purchaseRequest"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler, string transType)
        {
            // transType is handed to the request builder; PreAuthAsync sends through the same
            // CreatePurchaseRequest with its own transType.
            var purchase = requestHandler.CreatePurchaseRequest(purchaseRequest, transType);
            var purchaseResonse = await _dal.ProcessRequestAsync(purchase);
            var response = await _dal.ProcessEFTResponse(purchaseResonse, purchaseRequest);

            TransactionResponse transactionResponse = responseHandler.MonerisTransResponseToTransactionResponse(response, purchaseRequest);
            // The response is saved before the receipts are requested. If either receipt call
            // throws, the vault already holds the transaction while the caller gets the exception.
            _recoveryVaultService.SaveTransaction(transactionResponse);

            // The merchant receipt is fetched before the customer receipt, and each is its own
            // request and reply. A completed transaction therefore takes three round-trips to the
            // terminal.
            transactionResponse.MerchantReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Merchant);
            transactionResponse.CustomerReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Customer);

            return transactionResponse;
        }

        /// <summary>
        /// Sends a refund request.
        /// </summary>
        /// <param name="refundRequest"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // Same build, send, parse, convert, save and receipt sequence as PurchaseAsync, with a
            // refund request and no transType.
            var refund = requestHandler.CreateRefundRequest(refundRequest);
            var refundResponse = await _dal.ProcessRequestAsync(refund);
            var response = await _dal.ProcessEFTResponse(refundResponse, refundRequest);

            TransactionResponse transactionResponse = responseHandler.MonerisTransResponseToTransactionResponse(response, refundRequest);
            _recoveryVaultService.SaveTransaction(transactionResponse);

            transactionResponse.MerchantReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Merchant);
            transactionResponse.CustomerReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Customer);

            return transactionResponse;
        }

        /// <summary>
        /// Sends a void request.
        /// </summary>
        /// <param name="voidRequest"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // Same sequence again for a void, built by CreateVoidRequest.
            var refund = requestHandler.CreateVoidRequest(voidRequest);
            var refundResponse = await _dal.ProcessRequestAsync(refund);
            var response = await _dal.ProcessEFTResponse(refundResponse, voidRequest);

            TransactionResponse transactionResponse = responseHandler.MonerisTransResponseToTransactionResponse(response, voidRequest);
            _recoveryVaultService.SaveTransaction(transactionResponse);

            transactionResponse.MerchantReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Merchant);
            transactionResponse.CustomerReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Customer);

            return transactionResponse;
        }

        /// <summary>
        /// Sends a pre-auth request.
        /// </summary>
        /// <param name="preAuthRequest"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> PreAuthAsync(PurchaseRequest preAuthRequest, IRequestHandler requestHandler, IResponseHandler responseHandler, string transType)
        {
            // A pre-auth goes out as a purchase request, and only the transType chosen by the
            // caller sets it apart.
            var preAuth = requestHandler.CreatePurchaseRequest(preAuthRequest, transType);
            var preAuthResponse = await _dal.ProcessRequestAsync(preAuth);
            var response = await _dal.ProcessEFTResponse(preAuthResponse, preAuthRequest);

            TransactionResponse transactionResponse = responseHandler.MonerisTransResponseToTransactionResponse(response, preAuthRequest);
            _recoveryVaultService.SaveTransaction(transactionResponse);

            transactionResponse.MerchantReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Merchant);
            transactionResponse.CustomerReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Customer);

            return transactionResponse;
        }

        /// <summary>
        /// Sends a finalize pre-auth request.
        /// </summary>
        /// <param name="finalizePreAuthRequest"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest, IRequestHandler requestHandler, IResponseHandler responseHandler, string transType)
        {
            // Finalize also takes a transType for the builder, then follows the same
            // save-then-receipts sequence.
            var pterminalFinalizePreAuth = requestHandler.CreateFinalizePreAuthRequest(finalizePreAuthRequest, transType);
            var response = await _dal.ProcessRequestAsync(pterminalFinalizePreAuth);
            var finalizePreAuthResponse = await _dal.ProcessEFTResponse(response, finalizePreAuthRequest);

            TransactionResponse transactionResponse = responseHandler.MonerisTransResponseToTransactionResponse(finalizePreAuthResponse, finalizePreAuthRequest);
            _recoveryVaultService.SaveTransaction(transactionResponse);

            transactionResponse.MerchantReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Merchant);
            transactionResponse.CustomerReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Customer);

            return transactionResponse;
        }

        /// <summary>
        /// Sends a request to get X report.
        /// </summary>
        /// <returns></returns>
        internal async Task<ReportResponse> XReportAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // The same string "openTotal" names the batch operation for both the request builder
            // and the parser, so the two must be changed together.
            var pterminalOpenTotals = requestHandler.CreateBatchRequest("openTotal");
            var response = await _dal.ProcessRequestAsync(pterminalOpenTotals);
            var processOpenTotals = await _dal.ProcessBatchResponse(response, "openTotal");

            return responseHandler.MonerisBatchResponseToReportResponse(processOpenTotals, ReceiptType.XReport);
        }

        /// <summary>
        /// Sends a request to get Z report.
        /// </summary>
        /// <returns></returns>
        internal async Task<ReportResponse> ZReportAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // The Z report uses "batchClose" in both places, and its result is labelled
            // ReceiptType.ZReport.
            var pterminalBatchClose = requestHandler.CreateBatchRequest("batchClose");
            var response = await _dal.ProcessRequestAsync(pterminalBatchClose);
            var batchCloseData = await _dal.ProcessBatchResponse(response, "batchClose");

            return responseHandler.MonerisBatchResponseToReportResponse(batchCloseData, ReceiptType.ZReport);
        }

        /// <summary>
        /// Sends a request to get card data.
        /// </summary>
        /// <returns></returns>
        internal async Task<Dictionary<string, string>> GetCardDataAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // The card read yields key/value outputs; GetCardData picks the EncryptedTrack2 entry
            // from them.
            var cardReadRequest = requestHandler.CreateEncryptedCardReadRequest();
            var response = await _dal.ProcessRequestAsync(cardReadRequest);
            var cardReadData = await _dal.ProcessCardReadResponse(response);

            // The converted dictionary is returned whole, so callers see every key the response
            // handler produced.
            return responseHandler.MonerisCardReadRespsoneToCardDataDictionary(cardReadData);
        }

        /// <summary>
        /// Sends a request to perform a giftcard purchase.
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="totalAmount"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> VerifyGiftCardPurchaseAsync(string transactionId, decimal totalAmount, string cardVerificationNumber, IReceiptParsingService receiptParsingService, IRequestHandler requestHandler, IResponseHandler responseHandler, CurrencyCode currencyCode)
        {
            // Gift card purchase and refund start with a card read. If no track 2 comes back, the
            // empty string is still passed on to the request builder.
            string encryptedTrack2 = await GetCardData(requestHandler, responseHandler);

            var pGiftPurchaseRequest = requestHandler.CreateVerifyGiftCardPurchaseRequest(transactionId, totalAmount, cardVerificationNumber, encryptedTrack2);
            // Gift card sends use ProcessGiftCardPurchaseRequestAsync instead of
            // ProcessRequestAsync plus a parse step. The result is neither saved to the recovery
            // vault nor given fetched receipts.
            var response = await _dal.ProcessGiftCardPurchaseRequestAsync(pGiftPurchaseRequest);

            return responseHandler.GiftCardReceiptToTransactionResponse(response, receiptParsingService, transactionId, totalAmount.ToString(), TransactionType.Purchase, currencyCode);
        }

        /// <summary>
        /// Sends a request to perform a giftcard refund.
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="referenceNumber"></param>
        /// <param name="totalAmount"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> VerifyGiftCardRefundAsync(string transactionId, string referenceNumber, decimal totalAmount, string cardVerificationNumber, IReceiptParsingService receiptParsingService, IRequestHandler requestHandler, IResponseHandler responseHandler, CurrencyCode currencyCode)
        {
            // Same card read first; the reference number travels with the amount and CVC/CVV to
            // the refund builder.
            string encryptedTrack2 = await GetCardData(requestHandler, responseHandler);

            var pGiftPurchaseRequest = requestHandler.CreateVerifyGiftCardRefundRequest(transactionId, totalAmount, referenceNumber, cardVerificationNumber, encryptedTrack2);
            var response = await _dal.ProcessGiftCardRefundRequestAsync(pGiftPurchaseRequest);

            return responseHandler.GiftCardReceiptToTransactionResponse(response, receiptParsingService, transactionId, totalAmount.ToString(), TransactionType.Refund, currencyCode);
        }

        /// <summary>
        /// Sends a request to perform a giftcard void.
        /// </summary>
        /// <param name="transactionId"></param>
        /// <param name="eftTransactionId"></param>
        /// <returns></returns>
        internal async Task<TransactionResponse> VerifyGiftCardVoidAsync(string transactionId, string eftTransactionId, decimal totalAmount, string cardVerificationNumber, IReceiptParsingService receiptParsingService, IRequestHandler requestHandler, IResponseHandler responseHandler, CurrencyCode currencyCode)
        {
            // A void sends only the two ids and the CVC/CVV, with no card read; totalAmount is
            // used only to fill the converted response.
            var pGiftVoidRequest = requestHandler.CreateVerifyGiftCardVoidRequest(transactionId, eftTransactionId, cardVerificationNumber);
            var response = await _dal.ProcessGiftCardVoidRequestAsync(pGiftVoidRequest);

            return responseHandler.GiftCardReceiptToTransactionResponse(response, receiptParsingService, transactionId, totalAmount.ToString(), TransactionType.Void, currencyCode);
        }

        /// <summary>
        /// Used to handle the returned response from the terminal.
        /// </summary>
        /// <param name="purchaseRequest"></param>
        /// <returns></returns>
        internal TransactionResponse GiftCardPurchase(PurchaseRequest purchaseRequest)
        {
            // No terminal call happens here. The response reports Success with WaitingForInput and
            // holds one CardData verification whose Value is null, to be filled with the CVC/CVV
            // the prompt asks for.
            TransactionResponse response = new TransactionResponse(purchaseRequest)
            {
                ResultCode = ResultCode.Success,
                AuthorizationStatus = AuthorizationStatus.WaitingForInput,
            };

            Verification verification = new Verification
            {
                DisplayText = "Please enter CVC/CVV",
                VerificationType = VerificationType.CardData,
                DataType = DataType.String,
                Value = null
            };

            response.VerificationInfo.Add(verification);

            return response;
        }

        /// <summary>
        /// Used to handle the returned response from the terminal.
        /// </summary>
        /// <param name="refundRequest"></param>
        /// <returns></returns>
        internal TransactionResponse GiftCardRefund(RefundRequest refundRequest)
        {
            // Same prompt-only response for a gift card refund.
            TransactionResponse response = new TransactionResponse(refundRequest)
            {
                ResultCode = ResultCode.Success,
                AuthorizationStatus = AuthorizationStatus.WaitingForInput
            };

            Verification verification = new Verification
            {
                DisplayText = "Please enter CVC/CVV",
                VerificationType = VerificationType.CardData,
                DataType = DataType.String,
                Value = null
            };

            response.VerificationInfo.Add(verification);

            return response;
        }

        /// <summary>
        /// Used to handle the returned response from the terminal.
        /// </summary>
        /// <param name="voidRequest"></param>
        /// <returns></returns>
        internal TransactionResponse GiftCardVoid(VoidRequest voidRequest)
        {
            // Same prompt-only response for a gift card void.
            TransactionResponse response = new TransactionResponse(voidRequest)
            {
                ResultCode = ResultCode.Success,
                AuthorizationStatus = AuthorizationStatus.WaitingForInput
            };

            Verification verification = new Verification
            {
                DisplayText = "Please enter CVC/CVV",
                VerificationType = VerificationType.CardData,
                DataType = DataType.String,
                Value = null
            };

            response.VerificationInfo.Add(verification);

            return response;
        }

        /// <summary>
        /// Used to get return the previous completed transaction.
        /// </summary>
        /// <returns></returns>
        internal async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // Takes the stored response from the vault, then replaces its receipts with two fresh
            // receipt requests to the terminal.
            TransactionResponse retrievedTransaction = _recoveryVaultService.GetLastTransaction();

            retrievedTransaction.MerchantReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Merchant);
            retrievedTransaction.CustomerReceipt = await GetReceiptAsync(requestHandler, responseHandler, ReceiptType.Customer);

            return retrievedTransaction;
        }

        /// <summary>
        /// Sends a request to get a copy of the receipt from the previous transaction.
        /// </summary>
        /// <returns></returns>
        internal async Task<Receipt> GetReceiptAsync(IRequestHandler requestHandler, IResponseHandler responseHandler, ReceiptType type)
        {
            // Each call is one full request and parse cycle for a single receipt type.
            var pReceipt = requestHandler.CreateGetReceiptRequest(type);
            var receiptResponse = await _dal.ProcessRequestAsync(pReceipt);

            var receiptData = await _dal.ProcessGetReceiptResponse(receiptResponse, type);

            // The converter fills a whole TransactionResponse, but only one of its receipt fields
            // is used.
            TransactionResponse re = responseHandler.MonerisGetReceiptResponseToTransactionResponse(receiptData, type);

            // Merchant selects MerchantReceipt; any other type, including Customer, returns
            // CustomerReceipt.
            return type == ReceiptType.Merchant ? re.MerchantReceipt : re.CustomerReceipt;
        }

        /// <summary>
        /// Extracts the encrypted track 2 value from a card read; a missing entry yields an empty
        /// string rather than null.
        /// </summary>
        internal async Task<string> GetCardData(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var cardReadOutputs = await GetCardDataAsync(requestHandler, responseHandler);
            // TryGetValue leaves encryptedTrack2 null when the key is absent, which the next check
            // turns into an empty string.
            cardReadOutputs.TryGetValue("EncryptedTrack2", out string encryptedTrack2);

            if (encryptedTrack2 == null)
            {
                return string.Empty;
            }

            // Drops everything up to and including the first group separator character (0x1D).
            if (encryptedTrack2.Contains("\u001D"))
            {
                encryptedTrack2 = encryptedTrack2.Substring(encryptedTrack2.IndexOf('\u001D') + 1);
            }

            if (encryptedTrack2.Contains("\u001C"))
            {
                encryptedTrack2 = encryptedTrack2.Substring(0, encryptedTrack2.IndexOf('\u001C'));
            }

            return encryptedTrack2;
        }
    }
}

/*
 * Runs each payment-terminal operation as a fixed sequence. A request handler builds the outgoing
 * message, the data access layer sends it under a command name and awaits the reply string, and a
 * response handler turns that reply into a domain response. Purchase, refund and void also write
 * recovery data before and after the exchange, and keep the TCP client listening only around the
 * awaited call. GetTransactionResponseAsync reads that recovery data back to fill fields the
 * last-transaction query does not supply. Reprint and the two reports use the exchange alone, with
 * no recovery writes and no listening calls.
 */
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.MultiPay.Standard
{
    internal class EFTService
    {
        /// <summary>
        /// Command names passed as the second argument to _dal. Report serves both the X and the Z
        /// report, which differ only in the request that is built and in how the reply is
        /// processed.
        /// </summary>
        private const string Purchase = "PaymentPlusTCP";
        private const string Refund = "RefundTCP";
        private const string Void = "ReversalPlusTCP";
        private const string LastTransStatusTcp = "LastTransStatusTCP";
        private const string Reprint = "RePrintReceiptTCP";
        private const string Report = "RequestHostTotalTCP";

        private readonly IDal _dal;
        private readonly ITcpClientService _tcpClientService;
        private readonly IRecoveryVaultService _recoveryVaultService;

        /// <summary>
        /// All three dependencies are stored exactly as given and shared by every operation on this
        /// instance.
        /// </summary>
        internal EFTService(IDal dal, ITcpClientService tcpClientService, IRecoveryVaultService recoveryVaultService)
        {
            _dal = dal;
            _tcpClientService = tcpClientService;
            _recoveryVaultService = recoveryVaultService;
        }

        /// <summary>
        /// Recovery data is written twice. The first write, made before anything is sent, holds
        /// only the transaction id and the currency, so a later GetTransactionResponseAsync can
        /// find the id even if this call never completes. The second write, made after the reply,
        /// adds the card number and tip. The currency is stored as its ToString text and is
        /// converted back by CurrencyCodeService when read.
        /// </summary>
        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest,
            IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            //Save the recovery data
            _recoveryVaultService.SaveTransaction(new RecoveryTransactionData
            {
                TransactionId = purchaseRequest.TransactionId,
                CurrencyCode = purchaseRequest.AmountBreakdown.CurrencyCode.ToString()
            });

            //create request
            var multiPayrequest = requestHandler.CreatePurchaseRequest(purchaseRequest);

            //call async function to send request and receive response
            _tcpClientService.StartListening();
            // StartListening is called just before the awaited send and StopListening just after
            // it returns, so the TCP listener is active only for this exchange.
            var response = await _dal.ExecuteBaseCallAsync(multiPayrequest, Purchase);
            _tcpClientService.StopListening();

            //process the response
            TransactionResponse transactionResponse = responseHandler.ProcessPurchaseResponse(response, purchaseRequest);

            //Save the recovery data
            _recoveryVaultService.SaveTransaction(new RecoveryTransactionData
            {
                TransactionId = purchaseRequest.TransactionId,
                CurrencyCode = purchaseRequest.AmountBreakdown.CurrencyCode.ToString(),
                CardNumber = transactionResponse.CardDetails.CardNumber,
                TipAmount = transactionResponse.AmountBreakdown.TipAmount
            });

            // The second vault write reads CardDetails and AmountBreakdown from the processed
            // response, so the response handler must leave both non-null.
            return transactionResponse;
        }

        /// <summary>
        /// Same sequence as PurchaseAsync, using the refund request builder, the Refund command and
        /// ProcessRefundResponse.
        /// </summary>
        internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            //Save the recovery data
            _recoveryVaultService.SaveTransaction(new RecoveryTransactionData
            {
                TransactionId = refundRequest.TransactionId,
                CurrencyCode = refundRequest.AmountBreakdown.CurrencyCode.ToString()
            });

            //create request
            var multiPayrequest = requestHandler.CreateRefundRequest(refundRequest);

            //call async function to send request and receive response
            _tcpClientService.StartListening();
            var response = await _dal.ExecuteBaseCallAsync(multiPayrequest, Refund);
            _tcpClientService.StopListening();

            //process the response
            TransactionResponse transactionResponse = responseHandler.ProcessRefundResponse(response, refundRequest);

            //Save the recovery data
            _recoveryVaultService.SaveTransaction(new RecoveryTransactionData
            {
                TransactionId = refundRequest.TransactionId,
                CurrencyCode = refundRequest.AmountBreakdown.CurrencyCode.ToString(),
                CardNumber = transactionResponse.CardDetails.CardNumber,
                TipAmount = transactionResponse.AmountBreakdown.TipAmount
            });

            return transactionResponse;
        }

        /// <summary>
        /// Same sequence as PurchaseAsync, using the void request builder, the Void command and
        /// ProcessVoidResponse. The vault holds only the id and currency until the reply has been
        /// processed.
        /// </summary>
        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            //Save the recovery data
            _recoveryVaultService.SaveTransaction(new RecoveryTransactionData
            {
                TransactionId = voidRequest.TransactionId,
                CurrencyCode = voidRequest.AmountBreakdown.CurrencyCode.ToString()
            });

            //create request
            var multiPayrequest = requestHandler.CreateVoidRequest(voidRequest);

            //call async function to send request and receive response
            _tcpClientService.StartListening();
            var response = await _dal.ExecuteBaseCallAsync(multiPayrequest, Void);
            _tcpClientService.StopListening();

            //process the response
            TransactionResponse transactionResponse = responseHandler.ProcessVoidResponse(response, voidRequest);

            //Save the recovery data
            _recoveryVaultService.SaveTransaction(new RecoveryTransactionData
            {
                TransactionId = voidRequest.TransactionId,
                CurrencyCode = voidRequest.AmountBreakdown.CurrencyCode.ToString(),
                CardNumber = transactionResponse.CardDetails.CardNumber,
                TipAmount = transactionResponse.AmountBreakdown.TipAmount
            });

            return transactionResponse;
        }

        /// <summary>
        /// Recovers the outcome of the most recent transaction. The terminal's last-status reply
        /// supplies the total, result, type and EFT id. The vault's last record then overwrites the
        /// transaction id, tip, currency and card number. If a transaction was interrupted, that
        /// record is the first write and holds only the id and currency.
        /// </summary>
        internal async Task<TransactionResponse> GetTransactionResponseAsync(IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
           
            var multiPayrequest = requestHandler.CreateGetLastTransRequest();
            var response = await _dal.ExecuteGetLastCallAsync(multiPayrequest, LastTransStatusTcp);
            TransactionResponse transactionResponse = responseHandler.ProcessGetLastTransResponse(response);
            var recoveryVaultData = _recoveryVaultService.GetLastTransaction();
            transactionResponse.Ids.TransactionId = recoveryVaultData.TransactionId;
            transactionResponse.AmountBreakdown.TipAmount = recoveryVaultData.TipAmount;
            // The currency text saved earlier is turned back into a currency code through the
            // shared CurrencyCodeService instance.
            transactionResponse.AmountBreakdown.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(recoveryVaultData.CurrencyCode);
            transactionResponse.CardDetails.CardNumber = recoveryVaultData.CardNumber;
            return transactionResponse;
        }

        /// <summary>
        /// Uses ExecuteGetLastCallAsync, the same DAL path as the last-status query, with the
        /// Reprint command. The recovery vault is not touched.
        /// </summary>
        internal async Task<TransactionResponse> RePrintResponseAsync(IRequestHandler requestHandler,
            IResponseHandler responseHandler)
        {
            //create request
            var multiPayrequest = requestHandler.CreateRePrintRequest();

            //call async function to send request and receive response
            var response = await _dal.ExecuteGetLastCallAsync(multiPayrequest, Reprint);

            //process the response
            TransactionResponse transactionResponse = responseHandler.ProcessRePrintResponse(response);

            return transactionResponse;
        }

        /// <summary>
        /// Sends through ExecuteReportCallAsync under the shared Report command. Only the request
        /// builder and the processing method set this apart from XReport.
        /// </summary>
        internal async Task<ReportResponse> ZReport(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            //create request
            var multiPayrequest = requestHandler.CreateZReportRequest();

            //call async function to send request and receive response
            var response = await _dal.ExecuteReportCallAsync(multiPayrequest, Report);

            return responseHandler.ProcessZReportAsyncResponse(response);
        }

        /// <summary>
        /// Mirrors ZReport, using the X report request builder and ProcessXReportAsyncResponse.
        /// </summary>
        internal async Task<ReportResponse> XReport(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            //create request
            var multiPayrequest = requestHandler.CreateXReportRequest();

            //call async function to send request and receive response
            var response = await _dal.ExecuteReportCallAsync(multiPayrequest, Report);

            return responseHandler.ProcessXReportAsyncResponse(response);
        }
    }
}

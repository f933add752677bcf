/*
 * Turns plugin requests into the text commands sent to the payment terminal. Transaction commands
 * are built by filling a Body payload, serializing it to JSON and reading FullMessage from a fresh
 * Requests instance, which gives "startTransaction {json}". Simple commands are returned straight
 * from Header, and report and result queries add an argument in brackets. ParseAmount turns
 * amounts into whole minor units as text, and missing or unsupported inputs are rejected with
 * EFTArgumentException before anything is built.
 */
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Domain;
using Newtonsoft.Json;


namespace MelveDex.Plugin.NetworkInternational
{
    public class RequestHandler
    {
        /// <summary>
        /// Checks run in this order: breakdown present, total present, no tip, no cashback; only
        /// then is the body built. A QR tender with scanPED set adds barcode "SCAN_PED". A QR
        /// tender without scanPED uses the plain body but still gets type eposAlipaySale, and every
        /// other tender gets eposSale.
        /// </summary>
        public static string CreatePurchaseRequest(PurchaseRequest request, bool scanPED, PluginLogger pluginLogger)
        {
            
            if (request.AmountBreakdown == null)
            {
                pluginLogger.Log(LoggingLevel.WARNING, "AmountBreakdown needs to have a value");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown,
                    "AmountBreakdown needs to have a value");
            }
            AmountService.ValidateIsMissing(ParamName.TotalAmount, request.AmountBreakdown.TotalAmount);

            if (request.AmountBreakdown.TipAmount > 0)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.NotSupported, ParamName.TipAmount,
                    "Gratuity is not supported by Network International");
            }

            if (request.AmountBreakdown.CashbackAmount > 0)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.NotSupported, ParamName.CashbackAmount,
                    "Cashback is not supported by Network International");
            }

            Requests req = new Requests();

            if (request.TenderType == TenderType.QR && scanPED)
            {
                Body.StartQRTransaction body = new Body.StartQRTransaction();
                body.amount = ParseAmount(request.AmountBreakdown.TotalAmount, pluginLogger);
                body.sourceid = request.TransactionId;
                // Inside this branch the tender is always QR, so the type is always
                // eposAlipaySale.
                body.type = (request.TenderType == TenderType.QR) ? "eposAlipaySale" : "eposSale";
                body.barcode = "SCAN_PED";

                req.StartTransaction.Body = JsonConvert.SerializeObject(body);
            }
            else
            {
                Body.StartTransaction body = new Body.StartTransaction();
                body.amount = ParseAmount(request.AmountBreakdown.TotalAmount, pluginLogger);
                body.sourceid = request.TransactionId;
                body.type = (request.TenderType == TenderType.QR) ? "eposAlipaySale" : "eposSale";

                req.StartTransaction.Body = JsonConvert.SerializeObject(body);
            }
           
            
            return req.StartTransaction.FullMessage;
        }

        /// <summary>
        /// Builds "updateTransaction {json}" carrying one parameter name and its value; neither
        /// string is checked.
        /// </summary>
        public static string CreateUpdateTransactionRequest(string parameter, string parameterValue)
        {
            Requests req = new Requests();
            var body = new Body.UpdateTransaction();
            body.parameter = parameter;
            body.parameterValue = parameterValue;

            req.UpdateTransaction.Body = JsonConvert.SerializeObject(body);
            return req.UpdateTransaction.FullMessage;
        }

        /// <summary>
        /// QR refunds send the original AdditionalId as aliPayId with type eposAlipayRefund. Other
        /// refunds send the original EFTTransactionId as refundApprovalCode with type eposRefund.
        /// When OriginalIds is null, these fields are null.
        /// </summary>
        public static string CreateRefundRequest(RefundRequest request, PluginLogger pluginLogger)
        {
            Requests req = new Requests();

            if (request.TenderType == TenderType.QR)
            {
                var body = new Body.StartQRRefund();
                body.amount = ParseAmount(request.AmountBreakdown.TotalAmount, pluginLogger);
                body.sourceid = request.TransactionId;
                body.type = "eposAlipayRefund";
                body.aliPayId = request.OriginalIds?.AdditionalId;

                req.StartTransaction.Body = JsonConvert.SerializeObject(body);
            }
            else
            {
                var body = new Body.StartRefund();
                body.amount = ParseAmount(request.AmountBreakdown.TotalAmount, pluginLogger);
                body.sourceid = request.TransactionId;
                body.type = "eposRefund";
                body.refundApprovalCode = request.OriginalIds?.EFTTransactionId;

                req.StartTransaction.Body = JsonConvert.SerializeObject(body);
            }

            return req.StartTransaction.FullMessage;
        }

        /// <summary>
        /// Requires a breakdown with a total and a non-empty original transaction id, which becomes
        /// voidOriginalId. The amount is validated but not copied into the body, so the void names
        /// only the original transaction. The type is eposAlipayVoid for QR tenders and eposVoid
        /// otherwise.
        /// </summary>
        public static string CreateVoidRequest(VoidRequest request, PluginLogger pluginLogger)
        {
            if (request.AmountBreakdown == null)
            {
                pluginLogger.Log(LoggingLevel.WARNING, "AmountBreakdown needs to have a value");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown,
                    "AmountBreakdown needs to have a value");
            }
            AmountService.ValidateIsMissing(ParamName.TotalAmount, request.AmountBreakdown.TotalAmount);

            if (string.IsNullOrEmpty(request.OriginalIds?.TransactionId))
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.OriginalTransactionId,
                    "Missing original transaction id");
            }

            var body = new Body.StartVoid();
            body.sourceid = request.TransactionId;
            body.type = (request.TenderType == TenderType.QR) ? "eposAlipayVoid" : "eposVoid";
            body.voidOriginalId = request.OriginalIds?.TransactionId;

            Requests req = new Requests();
            req.StartTransaction.Body = JsonConvert.SerializeObject(body);

            return req.StartTransaction.FullMessage;
        }

        /// <summary>
        /// Gives "report(Z)"; CreateXRequest gives "report(X)".
        /// </summary>
        public static string CreateZRequest()
        {
            return Header.Report + "(Z)";
        }

        public static string CreateXRequest()
        {
            return Header.Report + "(X)";
        }

        public static string CreateGetStatusRequest()
        {
            return Header.GetStatus;
        }

        /// <summary>
        /// For sourceId "T1" this gives "getResult(T1)"; the id is inserted as is, with no
        /// escaping.
        /// </summary>
        public static string CreateGetTransactionRequest(string sourceId)
        {
            string body = "(" + sourceId + ")";

            return Header.GetResult + body;
        }

        public static string CreateCancelRequest()
        {
            return Header.CancelTransaction;
        }

        public static string CreateUpdatePedRequest()
        {
            return Header.UpdatePed;
        }

        public static string CreateConnectRequest()
        {
            return Header.Connect;
        }

        /// <summary>
        /// Converts a decimal in major units to a whole number of minor units as text, so 12.50
        /// becomes 1250 and then "1250". The cast drops any fraction below one unit, so 12.345
        /// gives "1234". Values above int.MaxValue after scaling are rejected with an
        /// EFTArgumentException.
        /// </summary>
        private static string ParseAmount(decimal amount, PluginLogger pluginLogger)
        {
            decimal parsedAmount = amount * 100;

            if (parsedAmount > int.MaxValue)
            {
                pluginLogger.Log(LoggingLevel.WARNING, "Parsing amount " + amount + " failed");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "Amount exceeds the max value");
            }

            return ((int)parsedAmount).ToString();

        }
    }
}

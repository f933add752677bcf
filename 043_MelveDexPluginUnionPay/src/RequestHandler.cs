/*
 * Builds the fixed-width character messages sent to the UnionPay terminal for purchases, refunds,
 * voids, reprints, transaction lookups and settlement (Z) reports, in bank-card and QR variants.
 * Each Create method fills fields of a UnionRequest, calls ConstructRequest for the raw string,
 * logs it and returns it as a char array. Sale-type requests go through CreateBaseRequest, which
 * writes the amount right-aligned, the transaction ID left-aligned and a random LRCcheck value
 * into the request's own field arrays. The purchase and refund builders call
 * CheckIfAmountIsMissing first, because CreateBaseRequest reads AmountBreakdown without a null
 * check. Original IDs are brought to fixed widths by FixIdLength, and original dates are
 * reformatted by FormatDateFromUTC.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using static MelveDex.Domain.EFT.EFTException;

namespace MelveDex.Plugin.UnionPay
{
    class RequestHandler
    {
        /// <summary>
        /// Bank-card purchase: the base fields plus the Payment type code. ApplicationType is not
        /// set here, so whatever value UnionRequest starts with is sent.
        /// </summary>
        public static char[] CreatePurchaseRequest(PurchaseRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.INFO, "PurchaseRequest: " + request.ToString());
            // Runs before CreateBaseRequest so that a null AmountBreakdown or a missing
            // TotalAmount raises an argument error instead of a null dereference inside it.
            CheckIfAmountIsMissing(request.AmountBreakdown);
            var baseRequest = CreateBaseRequest(request, pluginLogger);
            baseRequest.TransactionType = GetTransactionType(TransactionType.Purchase, pluginLogger).ToCharArray();
            var returnRequest = baseRequest.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw purchase request: " + returnRequest);
            baseRequest.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// Same as the bank-card purchase, but flagged with the QRCode application type and
        /// carrying the scanned code in QRInfo.
        /// </summary>
        public static char[] CreateQRPurchaseRequest(PurchaseRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.INFO, "QRPurchaseRequest: " + request.ToString());
            CheckIfAmountIsMissing(request.AmountBreakdown);
            var baseRequest = CreateBaseRequest(request, pluginLogger);
            baseRequest.ApplicationType = RequestItems.ApplicationType.QRCode.ToCharArray();
            // ensures QRCode has a length of 50, as per UnionPay docs. Blank trailing space is valid.
            while (request.QRCode.Length < 50)
            {
                // Pads request.QRCode itself, so the caller's request object holds the padded
                // value afterwards; for example, a 45-character code gets five spaces.
                request.QRCode += " ";
            }
            baseRequest.QRInfo = request.QRCode.ToCharArray();
            baseRequest.TransactionType = GetTransactionType(TransactionType.Purchase, pluginLogger).ToCharArray();
            var returnRequest = baseRequest.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw QR purchase request: " + returnRequest);
            baseRequest.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// QR refund: base fields, QR application type and the Refund code, plus the original EFT
        /// transaction ID left-padded with zeros to 12 characters and the original transaction date
        /// as local yyyyMMdd.
        /// </summary>
        public static char[] CreateQRRefundRequest(RefundRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.INFO, "QRRefundRequest: " + request.ToString());
            CheckIfAmountIsMissing(request.AmountBreakdown);
            var baseRequest = CreateBaseRequest(request, pluginLogger);
            baseRequest.ApplicationType = RequestItems.ApplicationType.QRCode.ToCharArray();
            baseRequest.TransactionType = GetTransactionType(TransactionType.Refund, pluginLogger).ToCharArray();
            // If OriginalIds is null, the null-conditional passes null on: FixIdLength then sends
            // 12 spaces, and FormatDateFromUTC fails to parse and throws EFTException.
            baseRequest.OriginalEFTTransactionId = FixIdLength(request.OriginalIds?.EFTTransactionId, 12, ParamName.OriginalEFTTransactionId, 
                pluginLogger).ToCharArray();
            baseRequest.OriginalTransactionDate = FormatDateFromUTC(request.OriginalIds?.TransactionDateTime, pluginLogger).ToCharArray();
            var returnRequest = baseRequest.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw QR refund request: " + returnRequest);
            baseRequest.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// QR void: identifies the original transaction by its AdditionalId rather than by its EFT
        /// transaction ID and date.
        /// </summary>
        public static char[] CreateQRVoidRequest(VoidRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.INFO, "QRVoidRequest: " + request.ToString());
            var baseRequest = CreateBaseRequest(request, pluginLogger);
            baseRequest.ApplicationType = RequestItems.ApplicationType.QRCode.ToCharArray();
            baseRequest.TransactionType = GetTransactionType(TransactionType.Void, pluginLogger).ToCharArray();
            // Must trim QR from end of AdditionalId when voiding because
            // there is no UI option to void only bank card transactions in the POS.
            var originalAdditionalId = request.OriginalIds?.AdditionalId;
            if (originalAdditionalId != null && originalAdditionalId.Contains("QR"))
            {
                // ProcessResponse appends "QR" to AdditionalId for QR transactions, and dropping
                // the last two characters restores the trace ID, so "123456QR" becomes "123456".
                // This writes back into request.OriginalIds, so the caller's object changes too.
                request.OriginalIds.AdditionalId = originalAdditionalId.Remove(originalAdditionalId.Length - 2);
            }
            // Six characters: a shorter ID is zero-padded on the left, a missing one becomes six
            // spaces, and a longer one throws.
            baseRequest.OriginalDocumentNumber = FixIdLength(request.OriginalIds?.AdditionalId, 6, ParamName.OriginalAdditionalId, pluginLogger).ToCharArray();
            var returnRequest = baseRequest.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw QR Void request: " + returnRequest);
            baseRequest.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// Bank-card counterpart of CreateQRRefundRequest; it is the same except that the
        /// application type is left as UnionRequest sets it.
        /// </summary>
        public static char[] CreateRefundRequest(RefundRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.INFO, "RefundRequest: " + request.ToString());
            CheckIfAmountIsMissing(request.AmountBreakdown);
            var baseRequest = CreateBaseRequest(request, pluginLogger);
            baseRequest.TransactionType = GetTransactionType(TransactionType.Refund, pluginLogger).ToCharArray();
            baseRequest.OriginalEFTTransactionId = FixIdLength(request.OriginalIds?.EFTTransactionId, 12, ParamName.OriginalEFTTransactionId, pluginLogger).ToCharArray();
            baseRequest.OriginalTransactionDate = FormatDateFromUTC(request.OriginalIds?.TransactionDateTime, pluginLogger).ToCharArray();
            var returnRequest = baseRequest.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw refund request: " + returnRequest);
            baseRequest.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// Bank-card void; unlike CreateQRVoidRequest, it sends AdditionalId as given, without
        /// stripping a QR suffix.
        /// </summary>
        public static char[] CreateVoidRequest(VoidRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.INFO, "VoidRequest: " + request.ToString());
            var baseRequest = CreateBaseRequest(request, pluginLogger);
            baseRequest.TransactionType = GetTransactionType(TransactionType.Void, pluginLogger).ToCharArray();
            baseRequest.OriginalDocumentNumber = FixIdLength(request.OriginalIds?.AdditionalId, 6, ParamName.OriginalAdditionalId, pluginLogger).ToCharArray();
            var returnRequest = baseRequest.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw void request: " + returnRequest);
            baseRequest.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// Reprint sets no amount or transaction ID, and the original document number is six zeros.
        /// </summary>
        public static char[] CreateReprintRequest(PluginLogger pluginLogger)
        {
            var request = new UnionRequest(pluginLogger);
            request.LRCcheck = CreateLRC();
            request.TransactionType = RequestItems.UMSTransactionType.Reprint.ToCharArray();
            request.OriginalDocumentNumber = "000000".ToCharArray();
            var returnRequest = request.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw reprint request: " + returnRequest);
            request.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// Looks up an earlier transaction by the caller's TransactionId. AdditionalId only picks
        /// the application type: QR when it contains the marker that ProcessResponse appends.
        /// </summary>
        public static char[] CreateGetTransactionRequest(TransactionIdentification ids, PluginLogger pluginLogger)
        {
            var request = new UnionRequest(pluginLogger);
            request.LRCcheck = CreateLRC();
            request.TransactionType = RequestItems.UMSTransactionType.GetTransaction.ToCharArray();
            request.TransactionId = FrontOfArray(ids.TransactionId, request.TransactionId);
            
            if (ids.AdditionalId.Contains("QR"))
            {
                pluginLogger.Log(LoggingLevel.INFO, "Getting a QR Transaction");
                request.ApplicationType = RequestItems.ApplicationType.QRCode.ToCharArray();
            }
            else
            {
                pluginLogger.Log(LoggingLevel.INFO, "Getting a Bank Card Transaction");
                request.ApplicationType = RequestItems.ApplicationType.BankCard.ToCharArray();
            }
            
            var returnRequest = request.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw reprint request: " + returnRequest);
            request.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// Bank-card settlement (Z) report: only the Settlement type code and LRCcheck are set.
        /// </summary>
        public static char[] CreateZReportRequest(PluginLogger pluginLogger)
        {
            var request = new UnionRequest(pluginLogger);
            request.LRCcheck = CreateLRC();
            request.TransactionType = RequestItems.UMSTransactionType.Settlement.ToCharArray();
            var returnRequest = request.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw BankCard Z-report request: " + returnRequest);
            request.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// QR settlement report: the same as CreateZReportRequest plus the QRCode application type.
        /// ResponseHandler.ValidateZReportResponse logs this report's reply but judges success only
        /// from the bank-card reply.
        /// </summary>
        public static char[] CreateQRZReportRequest(PluginLogger pluginLogger)
        {
            var request = new UnionRequest(pluginLogger);
            request.LRCcheck = CreateLRC();
            request.TransactionType = RequestItems.UMSTransactionType.Settlement.ToCharArray();
            request.ApplicationType = RequestItems.ApplicationType.QRCode.ToCharArray();
            var returnRequest = request.ConstructRequest();
            pluginLogger.Log(LoggingLevel.INFO, "Raw QR Z-report request: " + returnRequest);
            request.LogInfo();
            return returnRequest.ToCharArray();
        }

        /// <summary>
        /// Creates the basic request 
        /// </summary>
        private static UnionRequest CreateBaseRequest(BaseRequest payRequest, PluginLogger pluginLogger)
        {
            // Fills only the fields shared by every sale-type request; callers then set the type,
            // application type and original IDs on the returned object.
            var request = new UnionRequest(pluginLogger);
            // Only logs warnings. Surcharge, cashback, tax and tip are never sent separately; the
            // only amount sent is the TotalAmount written next.
            ValidateAmountBreakdown(payRequest.AmountBreakdown, pluginLogger);
            // request.Amount is the request's own field array. HandleAmount writes digits into it
            // in place and returns the same array.
            request.Amount = HandleAmount(payRequest.AmountBreakdown.TotalAmount, request.Amount);
            request.LRCcheck = CreateLRC();
            request.TransactionId = FrontOfArray(payRequest.TransactionId, request.TransactionId);
            return request;
        }

        /// <summary>
        /// Never rejects input: each positive extra component only produces a warning, and none of
        /// them changes the amount that is sent.
        /// </summary>
        private static void ValidateAmountBreakdown(AmountBreakdown ab, PluginLogger pluginLogger)
        {
            if (ab.SurchargeAmount > 0)
            {
                pluginLogger.Log(LoggingLevel.WARNING, "Surcharge amount sent in, this is not sent to the terminal. Only TotalAmount is sent to the terminal.");
            }
            if (ab.CashbackAmount > 0)
            {
                pluginLogger.Log(LoggingLevel.WARNING, "Cashback amount sent in, this is not sent to the terminal. Only TotalAmount is sent to the terminal.");
            }
            if (ab.TaxAmount > 0)
            {
                pluginLogger.Log(LoggingLevel.WARNING, "Tax amount sent in, this is not sent to the terminal. Only TotalAmount is sent to the terminal.");
            }
            if (ab.TipAmount > 0)
            {
                pluginLogger.Log(LoggingLevel.WARNING, "Tip amount sent in, this is not sent to the terminal. Only TotalAmount is sent to the terminal.");
            }
        }

        /// <summary>
        /// Maps the three supported domain types to terminal codes: Purchase to "00", Void to "01"
        /// and Refund to "02". Any other type is logged and throws UnableToProcessResponse.
        /// </summary>
        private static string GetTransactionType(TransactionType type, PluginLogger pluginLogger)
        {
            switch (type)
            {
                case TransactionType.Purchase:
                    return RequestItems.UMSTransactionType.Payment;
                case TransactionType.Refund:
                    return RequestItems.UMSTransactionType.Refund;
                case TransactionType.Void:
                    return RequestItems.UMSTransactionType.Void;
                default:
                    pluginLogger.Log(LoggingLevel.ERROR, "Unable to convert the Transaction type " + type.ToString());
                    throw new EFTException(EFTErrorCode.UnableToProcessResponse, "Could not parse the request");
            }
        }

        /// <summary>
        /// Turns the client's original timestamp into a local calendar date of eight digits: the
        /// year, then the zero-padded month and day. ToLocalTime treats an unzoned value as UTC, so
        /// near midnight the local date can differ from the UTC date. A null or unparsable value
        /// throws EFTException.
        /// </summary>
        private static string FormatDateFromUTC(string date, PluginLogger pluginLogger)
        {
            try
            {
                var datetime = DateTime.Parse(date).ToLocalTime();
                return datetime.Year.ToString() + datetime.Month.ToString("00") + datetime.Day.ToString("00");
            }
            catch (Exception e)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Unable to parse the date from client, value: " + date);
                throw new EFTException(EFTErrorCode.UnableToProcessResponse, "Could not parse the request", e);
            }
        }

        /// <summary>
        /// The LRCcheck field is filled from Helpers.GetRandomDigits, not computed from the message
        /// contents.
        /// </summary>
        private static char[] CreateLRC()
        {
            return Helpers.GetRandomDigits(3).ToCharArray();
        }

        /// <summary>
        /// Converts to minor units by multiplying by 100 and truncating to int, then right-aligns
        /// the digits. For example, 12.34 becomes "1234" in the last four slots, and 12.345 also
        /// becomes "1234". ValidateAmountExceedingUIntValue runs before the int cast.
        /// </summary>
        private static char[] HandleAmount(decimal amount, char[] array)
        {
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, amount);
            return BackOfArray((((int)(amount * 100)).ToString()), array);
        }

        /// <summary>
        /// A null breakdown throws an argument error here; a missing total is reported through
        /// AmountService.ValidateIsMissing.
        /// </summary>
        private static void CheckIfAmountIsMissing(AmountBreakdown ab)
        {
            if (ab == null)
            {
                throw new EFTArgumentException(EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown, "AmountBreakdown can't be null");
            }
            AmountService.ValidateIsMissing(ParamName.TotalAmount, ab.TotalAmount);
        }

        /// <summary>
        /// Right-aligns value in array, overwriting the last value.Length slots and leaving earlier
        /// slots as they were; for example, "1234" in a 12-slot array fills indices 8 to 11.
        /// </summary>
        private static char[] BackOfArray(string value, char[] array)
        {
            var index = array.Length - value.Length;
            foreach (var c in value)
            {
                array[index] = c;
                index++;
            }

            return array;
        }

        /// <summary>
        /// Left-aligns value in array, overwriting the first value.Length slots and leaving the
        /// rest untouched. Values over 50 characters are rejected as an over-long TransactionId.
        /// </summary>
        private static char[] FrontOfArray(string value, char[] array)
        {
            if (value.Length > 50)
            {
                throw new EFTArgumentException(
                    EFTErrorCode.RequestArgumentError,
                    ParamName.TransactionId,
                    "TransactionId can not exceed 50 characters."
                );
            }

            for (int i = 0; i < value.Length; i++)
            {
                array[i] = value[i];
            }

            return array;
        }

        /// <summary>
        /// Brings an ID to exactly length characters. Null or empty becomes length spaces, and a
        /// shorter ID is left-padded with zeros, so "4567" at length 6 gives "004567". A longer ID
        /// is logged and throws RequestArgumentError.
        /// </summary>
        private static string FixIdLength(string id, int length, ParamName param, PluginLogger pluginLogger)
        {
            if (!(string.IsNullOrEmpty(id)))
            {
                if (id.Length > length)
                {
                    pluginLogger.Log(LoggingLevel.ERROR, "ID " + param.ToString() + " is too long: " + id);
                    throw new EFTArgumentException(EFTErrorCode.RequestArgumentError, 
                        param,  param.ToString() + " is too long, it needs to be " + length + " long");
                }

                int dif = id.Length;
                if (dif < length && dif != 0)
                {
                    pluginLogger.Log(LoggingLevel.INFO, "id is too short adding 0 in front");
                    while (id.Length < length)
                    {
                        id = id.Insert(0, "0");
                    }
                }
            }
            else
            {
                id = string.Empty;
                while (id.Length < length)
                {
                    id = id.Insert(0, " ");
                }
            }

            return id;
        }
    }
}

/*
 * Builds the JSON strings sent to the terminal for each operation by filling BaseRequest or
 * TransactionRequest objects and serializing them with Json.NET. All but one init_transaction
 * builder put the POS identifier from settings under the P62 key, so settingsService must be
 * assigned before those run. Money goes out as integer minor units through SendAmountConverter,
 * and a caller's transaction id is checked and zero-padded to twelve digits before it is sent as
 * posref. The replies to these requests are parsed by ResponseBuilder.
 */
using System;
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Velnemex.Switch.JsonRequest;
using MelveDex.Plugin.Velnemex.Switch.JsonResponse;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Velnemex.Switch.JsonRequest
{
    /// <summary>
    /// Serializes the outgoing terminal messages. settingsService must be set before use, because
    /// MelveDexUniqueID reads from it on each request.
    /// </summary>
    static class RequestBuilder
    {
        /// <summary>
        /// Static and shared by every caller, so assigning it again changes the id that all later
        /// requests carry.
        /// </summary>
        static public ISettingsService settingsService;
        static public string MelveDexUniqueID {
            get
            {
                return settingsService.GetValueString(SettingType.POSId);
            }
        }

        public static string CreateGetLastTransactionRequest(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(CreateGetLastTransactionRequest));
            return JsonConvert.SerializeObject(new BaseRequest
            {
                version = Constants.Version,
                message_type = "get_last_transaction"
            });
        }

        /// <summary>
        /// Starts a card transaction. P62 and the transaction type are always sent, posref only
        /// when a TransactionId is given, and merchant_id only when it is non-empty. With cashback,
        /// the authorized amount excludes it and the cashback goes in amount_other: a total of
        /// 25.00 with cashback 5.00 gives amount_authorized 2000 and amount_other 500. Surcharge,
        /// tip and tax are added only when they are non-zero.
        /// </summary>
        public static string CreateTransactionRequest(MelveDex.Domain.EFT.BaseRequest baseRequest, string transactionType, string merchantId , PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(CreateTransactionRequest));

            TransactionRequest request = new TransactionRequest
            {
                version = Constants.Version,
                message_type = "init_transaction",
                data = new Dictionary<string, object>()
                {
                    {DataKeys.P62, MelveDexUniqueID},
                    {DataKeys.TransactionType, transactionType }
                }
            };

            // ValidateTransactionId throws EFTArgumentException here, before anything is
            // serialized, when the id is too long or not numeric.
            if (!String.IsNullOrEmpty(baseRequest.TransactionId))
                request.data.Add(DataKeys.PosRef, ValidateTransactionId(baseRequest.TransactionId));
            // A failure while adding the merchant id is logged, and the request is still built
            // without that key.
            try
            {
                if (!String.IsNullOrEmpty(merchantId))
                {
                    request.data.Add("merchant_id", merchantId);
                }
            }
            catch (Exception ex)
            {
                pluginLogger.Log(LoggingLevel.ERROR, string.Format("Error when fetching MerchantId: Exception={0}, Message={1}", ex.GetType().ToString(), ex));
            }

            AmountBreakdown amountBreakdown = baseRequest.AmountBreakdown;

            //Add AmountAuthorized
            if (amountBreakdown.CashbackAmount != decimal.Zero)
            {
                request.data.Add(DataKeys.AmountAuthorized, SendAmountConverter(amountBreakdown.TotalAmount - amountBreakdown.CashbackAmount));
                request.data.Add(DataKeys.AmountOther, SendAmountConverter(amountBreakdown.CashbackAmount));
            }
            else
            {
                request.data.Add(DataKeys.AmountAuthorized, SendAmountConverter(amountBreakdown.TotalAmount));
            }

            //Optional paramas
            if (amountBreakdown.SurchargeAmount != decimal.Zero)
                request.data.Add(DataKeys.AmountSurcharge, SendAmountConverter(amountBreakdown.SurchargeAmount));

            if (amountBreakdown.TipAmount != decimal.Zero)
                request.data.Add(DataKeys.TipAmount, SendAmountConverter(amountBreakdown.TipAmount));

            if (amountBreakdown.TaxAmount != decimal.Zero)
                request.data.Add(DataKeys.TaxAmount, SendAmountConverter(amountBreakdown.TaxAmount));

            return JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// Only P62 and the reversal type go into data; no amount or reference from voidData is
        /// placed in the request.
        /// </summary>
        public static string CreateVoidRequest(VoidRequest voidData, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(CreateVoidRequest));

            return JsonConvert.SerializeObject(new TransactionRequest
            {
                version = Constants.Version,
                message_type = "init_transaction",
                data = new Dictionary<string, object>()
                {
                    {DataKeys.P62, MelveDexUniqueID},
                    {DataKeys.TransactionType, DataValues.Reversal }                    
                }
            });
        }

        /// <summary>
        /// Sends a purchase of the total amount with recurring set to true; cashback, tip and the
        /// other breakdown parts are not sent.
        /// </summary>
        public static string CreateTokenSubscriptionRequest(AmountBreakdown amount, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(CreateTokenSubscriptionRequest));

            return JsonConvert.SerializeObject(new TransactionRequest
            {
                version = Constants.Version,
                message_type = "init_transaction",
                data = new Dictionary<string, object>()
                {
                    {DataKeys.P62, MelveDexUniqueID},
                    {DataKeys.AmountAuthorized, SendAmountConverter(amount.TotalAmount) },
                    {DataKeys.TransactionType, DataValues.Purchase },
                    {DataKeys.Recurring, true }
                }
            });
        }

        public static string CreateUpdateRequest(PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(CreateUpdateRequest));

            return JsonConvert.SerializeObject(new BaseRequest
            {
                version = Constants.Version,
                message_type = "tms_update"
            });
        }

        /// <summary>
        /// Carries the code from a voice authorization in reply to the terminal's get_auth_code
        /// message; no P62 is included.
        /// </summary>
        public static string CreateVoiceAuthorizationRequest(string authorizationCode, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(CreateVoiceAuthorizationRequest));

            return JsonConvert.SerializeObject(new TransactionRequest
            {
                version = Constants.Version,
                message_type = "auth_code",
                data = new Dictionary<string, object>()
                {
                    {DataKeys.AuthorizationCode, authorizationCode}
                }
            });
        }

        /// <summary>
        /// The terminal's signature check is answered with proceed when accepted and abort
        /// otherwise.
        /// </summary>
        public static string CreateSignatureVerificationRequest(bool accepted, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT." + nameof(CreateSignatureVerificationRequest));

            return JsonConvert.SerializeObject(new BaseRequest
            {
                version = Constants.Version,
                message_type = accepted ? "proceed" : "abort"
            });
        }

        /// <summary>
        /// Unlike the other builders it takes no logger and logs nothing.
        /// </summary>
        public static string CreateGetProperties()
        {
            return JsonConvert.SerializeObject(new BaseRequest()
            {
                message_type = "get_properties",
                version = Constants.Version
            });
        }

        /// <summary>
        /// Gift card operation that carries an amount in minor units together with P62.
        /// </summary>
        public static string CreateGiftCardRequest(decimal amount, string transactionType, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT.CreateActivateGiftCardRequest");

            return JsonConvert.SerializeObject(new TransactionRequest
            {
                version = Constants.Version,
                message_type = "init_transaction",
                data = new Dictionary<string, object>()
                {
                    {DataKeys.P62, MelveDexUniqueID},
                    {DataKeys.TransactionType, transactionType },
                    {DataKeys.AmountAuthorized, SendAmountConverter(amount) }
                }
            });
        }

        /// <summary>
        /// Overload without an amount; its data holds only the transaction type, without P62.
        /// </summary>
        public static string CreateGiftCardRequest(string transactionType, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT.CreateActivateGiftCardRequest");

            return JsonConvert.SerializeObject(new TransactionRequest
            {
                version = Constants.Version,
                message_type = "init_transaction",
                data = new Dictionary<string, object>()
                {
                    { DataKeys.TransactionType, transactionType }
                }
            });
        }

        /// <summary>
        /// Accepts at most 12 characters that parse as a long, then re-formats them, so "4711"
        /// becomes "000000004711". Parsing before padding drops leading zeros, so "0042" and "42"
        /// produce the same posref.
        /// </summary>
        private static string ValidateTransactionId(string transactionId)
        {
            if (transactionId.Length > 12)
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TransactionId, "Unique id cannot be longer than 12 digits");

            long id;
            if (long.TryParse(transactionId, out id))
                return id.ToString().PadLeft(12, '0');
            else
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TransactionId, "Unique reference is not a valid number");
        }


        /// <summary>
        /// Converts an decimal amount into integer amount
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        private static int SendAmountConverter(decimal amount)
        {
            // The cast truncates toward zero, so 12.345 becomes 1234, and an amount outside the
            // int range makes the conversion throw OverflowException.
            return (int)(amount*100);
        }
    }
}

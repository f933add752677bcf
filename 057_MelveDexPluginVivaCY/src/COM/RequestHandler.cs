/*
 * Builds the slash-separated ASCII request strings that DAL frames and sends. Every builder starts
 * with an ECR0102 command token, then adds the session id (S), amount and currency (F), a local
 * timestamp (D), POS id (R), operator number (H), transaction id (T), a fixed G0:0:0 field and a
 * tip amount (M). Purchase, refund and void take their amounts from the request's AmountBreakdown
 * and validate it first, while last-transaction and X/Z report requests send zero amounts. The
 * currency fallback and the R and H values come from the settings service on each call.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using static MelveDex.Domain.EFT.EFTException;


namespace MelveDex.Plugin.VivaCY.COM
{
    internal class RequestHandler
    {
        /// <summary>
        /// For session "5", a total of 12.34 and a tip of 0, the result has the form
        /// ECR0102A/S5/F1234:n:2/D plus 14 digits/R0001/H117963/T.../G0:0:0/M0, where n is the
        /// integer value of the CurrencyCode member and R and H assume the default settings.
        /// </summary>
        public static string CreatePurchaseRequest(string sessionId, PurchaseRequest request, ISettingsService ss, PluginLogger pluginLogger)
        {
            List<string> values = new List<string>();
            values.Add("ECR0102A");
            values.Add("S" + sessionId);

            // Validation runs before any amount is read, so a null AmountBreakdown throws with a
            // logged message instead of failing at the property access below.
            ValidateAmountBreakdown(request.AmountBreakdown, pluginLogger);
            // A request without a currency falls back to the CurrencyCode setting. Enum.Parse
            // throws when the setting names no member, and if the parsed value is not a defined
            // member the F field is left out entirely.
            if (request.AmountBreakdown.CurrencyCode == CurrencyCode.Unknown) //currency code not set
            {
                CurrencyCode currencycode = (CurrencyCode)Enum.Parse(typeof(CurrencyCode), ss.GetValueString(SettingType.CurrencyCode));
                if (Enum.IsDefined(typeof(CurrencyCode), currencycode))
                {
                    values.Add("F" + ConvertAmount(request.AmountBreakdown.TotalAmount, pluginLogger) + ":" + ((int)currencycode).ToString() + ":2");
                }
            }
            else
            {
                values.Add("F" + ConvertAmount(request.AmountBreakdown.TotalAmount, pluginLogger) + ":" + ((int)request.AmountBreakdown.CurrencyCode).ToString() + ":2");
            }
            // Uses local time from DateTime.Now, formatted as fourteen digits with the year first.
            values.Add("D" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            values.Add("R" + ss.GetValueString(SettingType.POSId));
            values.Add("H" + ss.GetValueInt(SettingType.OperatorID));
            // Transaction ids of up to eight characters go out as they are. Longer ones are
            // replaced by T0 rather than truncated.
            if (request.TransactionId.Length <= 8)
            {
                values.Add("T" + request.TransactionId);
            }
            else { values.Add("T0"); }

            values.Add("G0:0:0");
            // The tip is converted but not validated here, and ConvertAmount's overflow error
            // names TotalAmount even when the tip is the value being converted.
            values.Add("M" + ConvertAmount(request.AmountBreakdown.TipAmount, pluginLogger));
            return string.Join("/", values);

        }

        /// <summary>
        /// Uses the same field layout as CreatePurchaseRequest, with the command token ECR0102Z
        /// instead of ECR0102A.
        /// </summary>
        public static string CreateRefundRequest(string sessionId, RefundRequest request, ISettingsService ss, PluginLogger pluginLogger)
        {
            List<string> values = new List<string>();
            values.Add("ECR0102Z");
            values.Add("S" + sessionId);
            ValidateAmountBreakdown(request.AmountBreakdown, pluginLogger);
            if (request.AmountBreakdown.CurrencyCode == CurrencyCode.Unknown) //currency code not set
            {
                CurrencyCode currencycode = (CurrencyCode)Enum.Parse(typeof(CurrencyCode), ss.GetValueString(SettingType.CurrencyCode));
                if (Enum.IsDefined(typeof(CurrencyCode), currencycode))
                {
                    values.Add("F" + ConvertAmount(request.AmountBreakdown.TotalAmount, pluginLogger) + ":" + ((int)currencycode).ToString() + ":2");
                }
            }
            else
            {
                values.Add("F" + ConvertAmount(request.AmountBreakdown.TotalAmount, pluginLogger) + ":" + ((int)request.AmountBreakdown.CurrencyCode).ToString() + ":2");
            }
            values.Add("D" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            values.Add("R" + ss.GetValueString(SettingType.POSId));
            values.Add("H" + ss.GetValueInt(SettingType.OperatorID));
            if (request.TransactionId.Length <= 8)
            {
                values.Add("T" + request.TransactionId);
            }
            else { values.Add("T0"); }
            values.Add("G0:0:0");
            values.Add("M" + ConvertAmount(request.AmountBreakdown.TipAmount, pluginLogger));
            return string.Join("/", values);

        }

        /// <summary>
        /// Builds the same fields as CreateRefundRequest, including the ECR0102Z command token,
        /// from a VoidRequest.
        /// </summary>
        public static string CreateVoidRequest(string sessionId, VoidRequest request, ISettingsService ss, PluginLogger pluginLogger)
        {
            List<string> values = new List<string>();
            values.Add("ECR0102Z");
            values.Add("S" + sessionId);
            ValidateAmountBreakdown(request.AmountBreakdown, pluginLogger);
            if (request.AmountBreakdown.CurrencyCode == CurrencyCode.Unknown) //currency code not set
            {
                CurrencyCode currencycode = (CurrencyCode)Enum.Parse(typeof(CurrencyCode), ss.GetValueString(SettingType.CurrencyCode));
                if (Enum.IsDefined(typeof(CurrencyCode), currencycode))
                {
                    values.Add("F" + ConvertAmount(request.AmountBreakdown.TotalAmount, pluginLogger) + ":" + ((int)currencycode).ToString() + ":2");
                }
            }
            else
            {
                values.Add("F" + ConvertAmount(request.AmountBreakdown.TotalAmount, pluginLogger) + ":" + ((int)request.AmountBreakdown.CurrencyCode).ToString() + ":2");
            }
            values.Add("D" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            values.Add("R" + ss.GetValueString(SettingType.POSId));
            values.Add("H" + ss.GetValueInt(SettingType.OperatorID));
            if (request.TransactionId.Length <= 8)
            {
                values.Add("T" + request.TransactionId);
            }
            else { values.Add("T0"); }
            values.Add("G0:0:0");
            values.Add("M" + ConvertAmount(request.AmountBreakdown.TipAmount, pluginLogger));
            return string.Join("/", values);

        }

        /// <summary>
        /// Adds an L segment before the session id and sends F0 with the configured currency, plus
        /// T0 and M0, since no amounts or transaction id are involved. The currency setting is
        /// parsed before any field is added, so an unparsable value throws first.
        /// </summary>
        public static string CreateGetLastTransactionRequest(string sessionId, ISettingsService ss) {
            List<string> values = new List<string>();
            var currencycode = (CurrencyCode)Enum.Parse(typeof(CurrencyCode), ss.GetValueString(SettingType.CurrencyCode));
            values.Add("ECR0102S");
            values.Add("L");
            values.Add("S" + sessionId);

            if (Enum.IsDefined(typeof(CurrencyCode), currencycode))
            {
                values.Add("F0:" + ((int)currencycode).ToString()+ ":2");
            }
          
            values.Add("D" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            values.Add("R" + ss.GetValueString(SettingType.POSId));
            values.Add("H" + ss.GetValueInt(SettingType.OperatorID));
            values.Add("T0");
            values.Add("G0:0:0");
            values.Add("M0");
            return string.Join("/", values);
        }

        /// <summary>
        /// Uses the same zero-amount layout as the last-transaction request, without the L segment
        /// and with the command token ECR0102T.
        /// </summary>
        public static string CreateXReportRequest(string sessionId, ISettingsService ss)
        {
            List<string> values = new List<string>();
            var currencycode = (CurrencyCode)Enum.Parse(typeof(CurrencyCode), ss.GetValueString(SettingType.CurrencyCode));
            values.Add("ECR0102T");
         
            values.Add("S" + sessionId);

            if (Enum.IsDefined(typeof(CurrencyCode), currencycode))
            {
                values.Add("F0:" + ((int)currencycode).ToString() + ":2");
            }

            values.Add("D" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            values.Add("R" + ss.GetValueString(SettingType.POSId));
            values.Add("H" + ss.GetValueInt(SettingType.OperatorID));
            values.Add("T0");
            values.Add("G0:0:0");
            values.Add("M0");
            return string.Join("/", values);
        }

        /// <summary>
        /// Identical to CreateXReportRequest except for the command token ECR0102W.
        /// </summary>
        public static string CreateZReportRequest(string sessionId, ISettingsService ss)
        {
            List<string> values = new List<string>();
            var currencycode = (CurrencyCode)Enum.Parse(typeof(CurrencyCode), ss.GetValueString(SettingType.CurrencyCode));
            values.Add("ECR0102W");

            values.Add("S" + sessionId);

            if (Enum.IsDefined(typeof(CurrencyCode), currencycode))
            {
                values.Add("F0:" + ((int)currencycode).ToString() + ":2");
            }

            values.Add("D" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            values.Add("R" + ss.GetValueString(SettingType.POSId));
            values.Add("H" + ss.GetValueInt(SettingType.OperatorID));
            values.Add("T0");
            values.Add("G0:0:0");
            values.Add("M0");
            return string.Join("/", values);
        }


        /// <summary>
        /// Multiplies by 100 and truncates toward zero with Decimal.ToInt32, so both 12.34 and
        /// 12.345 become "1234". A product above Int32.MaxValue is logged and rejected with an
        /// EFTArgumentException.
        /// </summary>
        private static string ConvertAmount(decimal amount, PluginLogger pluginLogger)
        {
            decimal value = amount * 100;

            if (value > Int32.MaxValue)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Parsing amount " + amount.ToString() + " failed");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "TotalAmount exceeds the max value");
            }

          return Decimal.ToInt32(value).ToString();
        }

        /// <summary>
        /// Throws for a null breakdown after logging it, then leaves the checks on TotalAmount to
        /// AmountService. The tip amount is not checked here.
        /// </summary>
        private static void ValidateAmountBreakdown(AmountBreakdown amountBreakdown, PluginLogger pluginLogger)
        {
            if (amountBreakdown == null)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "AmountBreakdown can't be null");
                throw new EFTArgumentException(EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown, "AmountBreakdown can't be null");
            }

            AmountService.ValidateIsMissing(ParamName.TotalAmount, amountBreakdown.TotalAmount);

            AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, amountBreakdown.TotalAmount);
        }
    }
}

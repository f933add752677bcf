/*
 * Adjusts a terminal payment request for tipping. One method applies a tip amount that is already
 * known; the other asks the customer for a gratuity on the terminal.
 */
using System;
using System.Text;
using Adyen.Model.TerminalApi;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Tips
{
    internal class TipService : ITipService
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public TipService(IPluginLogger pluginLogger, ISettingsService settingsService)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Splits the total into a base amount and a tip. For example, a TotalAmount of 23.00 with
        /// a TipAmount of 3.00 sends a RequestedAmount of 20.00 and a TipAmount of 3.00, so
        /// together they add up to the original total.
        /// </summary>
        public PaymentRequest AddTipToPaymentRequest(PaymentRequest paymentRequest, AmountBreakdown amountBreakdown)
        {
            paymentRequest.PaymentTransaction.AmountsReq.TipAmount = amountBreakdown.TipAmount;
            paymentRequest.PaymentTransaction.AmountsReq.RequestedAmount = amountBreakdown.TotalAmount - amountBreakdown.TipAmount;
            _pluginLogger.Log(LoggingLevel.INFO, "TipAmount added to request. AmountsReq.RequestedAmount: " + paymentRequest.PaymentTransaction.AmountsReq.RequestedAmount?.ToString());
            return paymentRequest;
        }

        /// <summary>
        /// The request's SaleData and SaleToAcquirerData must already exist, and TenderOption is
        /// set even when the method returns early. With TipOnSubtotalAmount enabled, the tip base
        /// is the total minus tax, for example 110.00 − 10.00 = 100.00; without a breakdown it
        /// stays 0.
        /// </summary>
        public PaymentRequest AddAskGratuityToPaymentRequest(PaymentRequest paymentRequest, AmountBreakdown amountBreakdown)
        {
            paymentRequest.SaleData.SaleToAcquirerData.TenderOption = "AskGratuity";
            if (!_settingsService.GetValueBool(SettingType.TipOnSubtotalAmount))
            {
                return paymentRequest;
            }

            var operationRoot = new OperationRoot();
            var operation = new Operation();
            operation.Type = "Payment";

            if (amountBreakdown != null)
            {
                operation.TipOptions.AmountToTipOn = amountBreakdown.TotalAmount - amountBreakdown.TaxAmount;
            }
                
            operationRoot.Operation.Add(operation);

            // The JSON is encoded as UTF-8 and then Base64 into SaleToPOIData, replacing any value
            // already there.
            string jsonString = JsonConvert.SerializeObject(operationRoot);
            string base64Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
            paymentRequest.SaleData.SaleToPOIData = base64Encoded;

            return paymentRequest;
        }
    }
}

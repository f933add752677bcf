using System;
using Newtonsoft.Json;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Nepting.Responses;
using MelveDex.Plugin.Nepting.Services;
using MelveDex.Plugin.Nepting.Interaction;

namespace MelveDex.Plugin.Nepting
{
    /// <summary>
    /// Handles Nepting API Response Services
    /// </summary>
    internal class ResponseHandler : IResponseHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        /// <summary>
        /// Initializes a <see cref="ResponseHandler"/> with a settings service.
        /// </summary>
        /// <param name="settingsService">Dependency on the settings service to get the receipt line width setting</param>
        /// <param name="pluginLogger">Plugin logger service</param>
        public ResponseHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Process Login response
        /// </summary>
        /// <param name="response">Response with the login request </param>
        public void ProcessLoginResponse(NeptingResponse response, IStoreService storeService)
        {
            // The stored data is read, updated and saved back. This keeps every other stored field
            // while the token and the login time are replaced.
            StoreData storeData = storeService.GetStoreData();

            storeData.Token = response.Token; //get the token that will be stored in the store data

            // This concatenates the response object itself, not its JSON, so the log shows only
            // its ToString().
            _pluginLogger.Log(LoggingLevel.INFO, "Token Response: " + response);

            // LastLogin is stored as local time in a culture-dependent string format.
            storeData.LastLogin = DateTime.Now.ToString();
            storeService.SaveStoreData(storeData);
        }
        
        /// <summary>
        /// Process Purchase response (success or fail)
        /// </summary>
        /// <param name="response">The response containing the information of the success or Failur of the Purchase transaction</param>
        /// <param name="purchaseRequest">The Purchase request from the Engine</param>
        /// <param name="storeService">Stores the Nepting Response</param>
        /// <returns></returns>
        public TransactionResponse ProcessPurchaseResponse(NeptingResponse response, PurchaseRequest purchaseRequest, IStoreService storeService, PrintAnswer printAnswer)
        {
            // The three transaction methods share ProcessNeptingResponse. TransactionType is set
            // after that call, so whatever the shared step leaves behind is overwritten.
            TransactionResponse transactionResponse = new TransactionResponse(purchaseRequest);
            ProcessNeptingResponse(response, transactionResponse, storeService, printAnswer);
            transactionResponse.TransactionType = TransactionType.Purchase;
            return transactionResponse;
        }

        /// <summary>
        /// Process Refund response (success or fail)
        /// </summary>
        /// <param name="response">The response containing the information of the success or Failur of the Refund transaction</param>
        /// <param name="refundRequest">The Refund request from the Engine</param>
        /// <param name="storeService">Stores the Nepting Response</param>
        /// <returns></returns>
        public TransactionResponse ProcessRefundResponse(NeptingResponse response, RefundRequest refundRequest, IStoreService storeService, PrintAnswer printAnswer)
        {
            TransactionResponse transactionResponse = new TransactionResponse(refundRequest);
            ProcessNeptingResponse(response, transactionResponse, storeService, printAnswer);
            transactionResponse.TransactionType = TransactionType.Refund;
            return transactionResponse;
        }

        /// <summary>
        /// Process Void response (success or fail)
        /// </summary>
        /// <param name="response">The response containing the information of the success or Failur of the Void transaction</param>
        /// <param name="voidRequest">The Void request from the Engine</param>
        /// <param name="storeService">Stores the Nepting Response</param>
        /// <returns></returns>
        public TransactionResponse ProcessVoidResponse(NeptingResponse response, VoidRequest voidRequest, IStoreService storeService, PrintAnswer printAnswer)
        {
            TransactionResponse transactionResponse = new TransactionResponse(voidRequest);
            ProcessNeptingResponse(response, transactionResponse, storeService, printAnswer);
            transactionResponse.TransactionType = TransactionType.Void;
            return transactionResponse;
        }

        /// <summary>
        /// Process GetLastTransaction response (success or fail)
        /// </summary>
        /// <param name="response">The response containing the information of the last transaction</param>
        /// <param name="storeService">Stores the Nepting Response</param>
        /// <returns></returns>
        public TransactionResponse ProcessGetLastTransactionResponse(NeptingResponse response, IStoreService storeService, PrintAnswer printAnswer)
        {
            TransactionResponse transactionResponse = new TransactionResponse(new BaseRequest());
            ProcessNeptingResponse(response, transactionResponse, storeService, printAnswer);
            // With no request to copy from, the transaction type is taken from the terminal's
            // MessageType. Anything other than Debit, Refund or Reversal becomes Unknown.
            transactionResponse.TransactionType = GetTransactionType(response.MessageType);
            return transactionResponse;
        }

        #region private functions

        private TransactionResponse ProcessNeptingResponse(NeptingResponse response, TransactionResponse transactionResponse, IStoreService storeService, PrintAnswer printAnswer)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Nepting Response: "+ JsonConvert.SerializeObject(response));
            // A fresh StoreData is created to hold only the MessageType. CreateAcknowledgeRequest
            // later reads it back through GetMessageType.
            StoreData storeData = new StoreData();
            storeData.MessageType = response.MessageType;
            storeService.SaveMessageType(storeData);

            // The result code and the authorization status both depend only on GlobalStatus being
            // "1". Any other value means Error and Declined.
            transactionResponse.ResultCode = GetResultCode(response.GlobalStatus);
            transactionResponse.Ids.TransactionDateTime = response.LocalTimestamp;
            transactionResponse.Ids.EFTTransactionId = response.MessageID;
            transactionResponse.Ids.TransactionId = response.MerchantTRSId;
            transactionResponse.CardDetails.CardNumber = response.MaskedAccountIdentifier;
            transactionResponse.CardDetails.CardIssuer = response.Scheme;
            transactionResponse.AuthorizationStatus = GetAuthStatus(response);
            // A null EntryMode is replaced with "" so the switch falls to Unknown.
            transactionResponse.VerificationMethod = GetVerificationMethod(response.EntryMode ?? "");

            // The terminal's amounts are in minor units. For example, "1250" becomes 12.50.
            // Decimal.Parse follows the current culture and throws on text that is not numeric.
            if (!String.IsNullOrEmpty(response.TipsAmount))
            {
                transactionResponse.AmountBreakdown.TipAmount = AmountConversion(Decimal.Parse(response.TipsAmount));
            }

            // The final amount replaces the total only when the terminal sends one. Otherwise the
            // total copied from the request stays.
            if (!String.IsNullOrEmpty(response.POSFinalAmount))
            {
                transactionResponse.AmountBreakdown.TotalAmount = AmountConversion(Decimal.Parse(response.POSFinalAmount));
            }

            if (!String.IsNullOrEmpty(response.MerchantReceipt))
            {
                transactionResponse.MerchantReceipt = CreateReceipt(response.MerchantReceipt, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Merchant);
                // Mandatory takes the cashier's print choice for this receipt. If the terminal
                // sent no receipt text, no receipt is created and the choice is not used.
                transactionResponse.MerchantReceipt.Mandatory = printAnswer.PrintMerchantReceipt; //add the field of if it prints or not for the auto acknowledgement
            }

            if (!String.IsNullOrEmpty(response.HolderTicket))
            {
                transactionResponse.CustomerReceipt = CreateReceipt(response.HolderTicket, _settingsService.GetValueInt(SettingType.ReceiptLineWidth), ReceiptType.Customer);
                transactionResponse.CustomerReceipt.Mandatory = printAnswer.PrintCustomerReceipt;
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Transaction Response: " + JsonConvert.SerializeObject(transactionResponse));
            return transactionResponse;
        }

        public Answer ProcessUserAnswer(string answer)
        {
            Answer response = new Answer();
            // A null or empty answer becomes an Answer with an empty Answered value.
            // CreateAcknowledgeRequest turns that empty value into GlobalStatus "3".
            response.Answered = "";

            if (!String.IsNullOrEmpty(answer))
            {
                response = JsonConvert.DeserializeObject<Answer>(answer);
            }
            
            return response;
        }

        /// <summary>
        /// Only "CUSTOMER" or "MERCHANT" changes a flag, and the match is exact and case-sensitive.
        /// Any other type returns printAnswer unchanged. An empty reply, or anything other than
        /// "YES", sets the flag to false.
        /// </summary>
        public PrintAnswer ProcessPrintAnswer(string answer, string receiptType, PrintAnswer printAnswer)
        {
            Answer response = new Answer();
            response.Answered = "";

            if (!String.IsNullOrEmpty(answer))
            {
                response = JsonConvert.DeserializeObject<Answer>(answer);
            }

            if (receiptType == "CUSTOMER")
            {
                printAnswer.PrintCustomerReceipt = (response.Answered == "YES") ? true : false;
            }
            
            if (receiptType == "MERCHANT")
            {
                printAnswer.PrintMerchantReceipt = (response.Answered == "YES") ? true : false;
            }

            return printAnswer;
        }

        private static ResultCode GetResultCode(string status)
        {
            if (status == "1")
            {
                return ResultCode.Success;
            }
            return ResultCode.Error;
        }

        private static AuthorizationStatus GetAuthStatus(NeptingResponse neptingResponse)
        {
            if (neptingResponse.GlobalStatus == "1")
            {
                return AuthorizationStatus.Approved;
            }
            return AuthorizationStatus.Declined;
        }

        private static decimal AmountConversion(decimal amount)
        {
            return amount/100;
        }

        private static EFTVerificationMethod GetVerificationMethod(string method)
        {
            switch(method)
            {
                case "1":
                    return EFTVerificationMethod.OnlinePIN;
                case "15":
                    return EFTVerificationMethod.OnlinePIN;
                case "16":
                    return EFTVerificationMethod.OnlinePIN;
                case "14":
                    return EFTVerificationMethod.OnlinePIN;
                case "92":
                    return EFTVerificationMethod.OnlinePINAndSignature;
                case "2":
                    return EFTVerificationMethod.Signature;
                case "91":
                    return EFTVerificationMethod.Signature;
                case "7":
                    return EFTVerificationMethod.None;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        private static TransactionType GetTransactionType(string MessageType)
        {
            switch (MessageType)
            {
                case "Debit":
                    return TransactionType.Purchase;
                case "Refund":
                    return TransactionType.Refund;
                case "Reversal":
                    return TransactionType.Void;
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// The receipt is split on "\n" only. Empty lines are kept as blank receipt lines, and a
        /// "\r" left over from "\r\n" stays in the text.
        /// </summary>
        private static Receipt CreateReceipt(string receiptText, int receiptLineWidth, ReceiptType type)
        {
            Receipt receipt = new Receipt(type);
            string[] lines = receiptText.Split(new string[] { "\n" }, StringSplitOptions.None);

            foreach (var item in lines)
            {
                receipt.Lines.Add(new ReceiptLine
                {
                    Line = ReceiptService.AlignLine(item, string.Empty, string.Empty, receiptLineWidth)
                });
            }

            return receipt;
        }

        #endregion
    }
}

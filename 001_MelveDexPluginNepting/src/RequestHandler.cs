/*
 * Builds the request objects this plugin sends to the Nepting terminal, and the JSON questions it
 * shows in the UI. The purchase, refund and void builders share CreateBasicTransactionRequest. It
 * checks the amounts first, then fills the common fields on a base request that carries the POS
 * identity from settings and a fresh message id. Each builder then sets only its MessageType and
 * any extra field. The token comes from the store data, where ResponseHandler.ProcessLoginResponse
 * saves it, so a login must succeed before transactions carry a valid token.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Nepting.Requests;
using MelveDex.Plugin.Nepting.Responses;
using MelveDex.Plugin.Nepting.Interaction;
using MelveDex.Plugin.Nepting.Services;
using MelveDex.Core;

namespace MelveDex.Plugin.Nepting
{
    /// <summary>
    /// Handles Nepting API Request Services
    /// </summary>
    internal class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// Supplies the login endpoints, the merchant code and the POS software identity stamped on
        /// base requests.
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        /// <summary>
        /// Initializes an object <see cref="RequestHandler"/> with the settings and logger
        /// </summary>
        /// <param name="settingsService">Dependency on the settings service to get all the settings</param>
        /// <param name="pluginLogger">Plugin logger service</param>
        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Creates a <see cref="LoginRequest"/> from the settings
        /// </summary>
        /// <returns>a LoginRequest to log onto the terminal</returns>
        public LoginRequest CreateLoginRequest()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Login Request");
            
            // WebServiceURL has no "new", so its nested initializer calls Add on the collection
            // the LoginRequest already holds. That adds Endpoint first and HttpEndpoint second.
            // The base request gives it the POS identity and a new message id.
            LoginRequest loginRequest = new LoginRequest(CreateBaseRequest())
            {
                MessageType = "Login",
                WebServiceURL =
                {
                    _settingsService.GetValueString(SettingType.Endpoint),
                    _settingsService.GetValueString(SettingType.HttpEndpoint)
                },
                MerchantCode = _settingsService.GetValueString(SettingType.MerchantID),
                UpdateActivated = "0"
            };

            _pluginLogger.Log(LoggingLevel.INFO, "Login Request: " + JsonConvert.SerializeObject(loginRequest));
            return loginRequest;
        }

        /// <summary>
        /// Creates a <see cref="TransactionRequest"/> for a Purchase transaction
        /// </summary>
        /// <param name="request"></param>
        /// <returns>a TransactionRequest for a Purchase transaction</returns>
        public TransactionRequest CreatePurchaseRequest(PurchaseRequest request, IStoreService storeService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Purchase Request");
            // The amounts are validated inside this call, so a negative or out-of-range amount
            // throws before MessageType is set.
            TransactionRequest transactionRequest = CreateBasicTransactionRequest(request, storeService);
            transactionRequest.MessageType = "Debit";
            // MeanOfPayment is already "Scan" for QR tenders, and the scanned code is sent as
            // WalletData; card tenders leave WalletData unset.
            if (request.TenderType == TenderType.QR)
            {
                transactionRequest.WalletData = request.QRCode;
            }
            _pluginLogger.Log(LoggingLevel.INFO, "Purchase Request: " + JsonConvert.SerializeObject(transactionRequest));
            return transactionRequest;
        }

        /// <summary>
        /// Creates a <see cref="TransactionRequest"/> for a Refund transaction
        /// </summary>
        /// <param name="request"></param>
        /// <returns>a TransactionRequest for a Refund transaction</returns>
        public TransactionRequest CreateRefundRequest(RefundRequest request, IStoreService storeService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Refund Request");
            TransactionRequest transactionRequest = CreateBasicTransactionRequest(request, storeService);
            // Refunds differ from purchases only in MessageType, and they never carry WalletData,
            // even for QR tenders.
            transactionRequest.MessageType = "Refund";
            _pluginLogger.Log(LoggingLevel.INFO, "Refund Request: " + JsonConvert.SerializeObject(transactionRequest));
            return transactionRequest;
        }

        /// <summary>
        /// Create a <see cref="TransactionRequest"/> for a Void transaction
        /// </summary>
        /// <param name="request"></param>
        /// <returns>a TransactionRequest for a Void transaction</returns>
        public TransactionRequest CreateVoidRequest(VoidRequest request, IStoreService storeService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Void Request");

            TransactionRequest transactionRequest = CreateBasicTransactionRequest(request, storeService);
            // Runs the same amount validation as a purchase, so a void also needs a valid
            // AmountBreakdown.
            transactionRequest.MessageType = "Reversal";

            // This runs after the shared build, so an amount error is reported before a missing
            // original id. A null or empty id throws EAException through LogErrorAndThrow.
            if (String.IsNullOrEmpty(request.OriginalIds.TransactionId))
            {
                LogErrorAndThrow("The original Transaction Id used for original transaction reference is missing");
            }
            // RefMerchantTRSId points the reversal at the merchant transaction id of the sale
            // being voided. MerchantTRSId still holds the void's own id.
            transactionRequest.RefMerchantTRSId = request.OriginalIds.TransactionId;

            _pluginLogger.Log(LoggingLevel.INFO, "Void Request: " + JsonConvert.SerializeObject(transactionRequest));
            return transactionRequest;
        }

        /// <summary>
        /// Create a <see cref="TransactionRequest"/> to get the last transaction performed by the EFT terminal
        /// </summary>
        /// <returns>a TransactionRequest for a Last Transaction request</returns>
        public TransactionRequest CreateGetLastTransactionRequest()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Get Last Transaction Request");

            // Passing true leaves POSEditor, POSSolution and POSVersion as empty strings. No
            // token, amount or tender is set, and no validation runs.
            TransactionRequest transactionRequest = new TransactionRequest(CreateBaseRequest(true))
            {
                MessageType = "LastTransaction"
            };

            _pluginLogger.Log(LoggingLevel.INFO, "Get Last Transaction Request: " + JsonConvert.SerializeObject(transactionRequest));
            return transactionRequest;
        }

        /// <summary>
        /// Creates a <see cref="InteractionRequest"/> to Answer an EFT request
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="_storeService"></param>
        public InteractionRequest CreateAcknowledgeRequest(Answer answer, IStoreService _storeService)
        {
            InteractionRequest interactionRequest = new InteractionRequest();
            // The reply echoes the MessageType the store service returns; ResponseHandler saves
            // that from each terminal response through SaveMessageType.
            StoreData storeData = _storeService.GetMessageType();

            interactionRequest.MessageType = storeData.MessageType;
            interactionRequest.GlobalStatus = "1";
            interactionRequest.MessageName = "EftResponse";
            interactionRequest.MessageId = GenerateMessageId();
            interactionRequest.InputText = answer.Answered;

            // An empty or null answer turns the reply into GlobalStatus "3" instead of "1".
            // ResponseHandler.ProcessUserAnswer yields Answered "" when the UI returns nothing,
            // which lands here as "3".
            if (String.IsNullOrEmpty(answer.Answered))
            {
                interactionRequest.GlobalStatus = "3";
            }

            _pluginLogger.Log(LoggingLevel.INFO, "The Interaction request is: " + JsonConvert.SerializeObject(interactionRequest));
            return interactionRequest;
        }

        /// <summary>
        /// Creates a <see cref="InteractionRequest"/> to Acknowledge the screen display from the EFT terminal
        /// </summary>
        public InteractionRequest CreateDisplayRequest()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Display Request");

            InteractionRequest interactionRequest = new InteractionRequest();

            // Unlike CreateAcknowledgeRequest, the type is fixed to "PosDisplay" and no input text
            // is sent, because a display needs only an acknowledgement.
            interactionRequest.MessageType = "PosDisplay";
            interactionRequest.GlobalStatus = "1";
            interactionRequest.MessageName = "EftResponse";
            interactionRequest.MessageId = GenerateMessageId();

            _pluginLogger.Log(LoggingLevel.INFO, "The Interaction request is: " + JsonConvert.SerializeObject(interactionRequest));
            return interactionRequest;
        }

        /// <summary>
        /// Creates a serialized <see cref="Question"/> to relay the EFT response to the UI
        /// </summary>
        /// <param name="response"></param>
        public string CreateQuestion(NeptingResponse response)
        {
            // Copies the terminal's prompt fields one to one, so the UI shows the terminal's text
            // and buttons and applies its length limits.
            Question question = new Question();
            question.DisplayText = response.Text;
            question.Buttons = response.InputText;
            question.AuthenticationNeeded = response.AuthNeeded;
            question.MinLength = response.MinLength;
            question.MaxLength = response.MaxLength;
            question.QuestionType = response.MessageType;
            // The UI timeout is the sum of both terminal timeouts. For example, Timeout "30000"
            // and AuthTimeout "5000" give 35000. Convert.ToInt32 treats null as 0 and throws on
            // non-numeric text.
            question.TimeoutMilisecond = Convert.ToInt32(response.Timeout) + Convert.ToInt32(response.AuthTimeout);

            _pluginLogger.Log(LoggingLevel.INFO, "Question request to UI: " + JsonConvert.SerializeObject(question));
            return JsonConvert.SerializeObject(question);
        }

        /// <summary>
        /// Builds a fixed YES/NO question with a 30000 ms timeout.
        /// ResponseHandler.ProcessPrintAnswer prints a receipt only when the answer is exactly
        /// "YES", so any other answer or an empty one means no print.
        /// </summary>
        public string CreatePrintQuestion(string message)
        {
            List<string> choices = new List<string>();
            choices.Add("YES");
            choices.Add("NO");

            Question question = new Question();
            question.DisplayText = message;
            question.Buttons = choices;
            question.QuestionType = "MelveDexQuestion";
            question.TimeoutMilisecond = 30000;

            _pluginLogger.Log(LoggingLevel.INFO, "Question request to UI: " + JsonConvert.SerializeObject(question));
            return JsonConvert.SerializeObject(question);
        }

        #region private functions

        /// <summary>
        /// Runs AmountService's negative check and uint-range check on the total, tip and cashback
        /// amounts. All three are checked, although only the total is sent in the request.
        /// </summary>
        private void ValidateAmount(AmountBreakdown amountBreakdown)
        {
            AmountService.ValidateAmountNotNegative(ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountNotNegative(ParamName.TipAmount, amountBreakdown.TipAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TipAmount, amountBreakdown.TipAmount);
            AmountService.ValidateAmountNotNegative(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
        }

        /// <summary>
        /// Only QR maps to "Scan". Every other tender type is sent as "Carte".
        /// </summary>
        private static string GetTenderType(TenderType tenderType)
        {
            if (tenderType == TenderType.QR)
            {
                return "Scan";
            }
            return "Carte";
        }

        /// <summary>
        /// Each call draws a new MessageId, so every request, including the acknowledgements, gets
        /// its own id.
        /// </summary>
        private NeptingBaseRequest CreateBaseRequest(bool isLastTransaction = false)
        {
            return new NeptingBaseRequest
            {
                MessageName = "PosRequest",
                POSEditor = (isLastTransaction) ? "" : _settingsService.GetValueString(SettingType.SoftwareManufacturer),
                POSSolution = (isLastTransaction) ? "" : _settingsService.GetValueString(SettingType.SoftwareName),
                POSVersion = (isLastTransaction) ? "" : _settingsService.GetValueString(SettingType.SoftwareVersion),
                MessageId = GenerateMessageId()
            };
        }

        /// <summary>
        /// Validation runs before any field is read, so a bad amount never reaches the terminal.
        /// The currency is sent two ways: CurrencyCode is the enum's integer value as text, and
        /// CurrencyAlpha is the enum member's name.
        /// </summary>
        private TransactionRequest CreateBasicTransactionRequest(BaseRequest request, IStoreService storeService)
        {
            ValidateAmount(request.AmountBreakdown);

            return new TransactionRequest(CreateBaseRequest())
            {
                Token = storeService.GetStoreData().Token, //obtained from Login
                MeanOfPayment = GetTenderType(request.TenderType),
                CashierId = request.StaffId,
                Amount = AmountConversion(request.AmountBreakdown.TotalAmount),
                MerchantTRSId = request.TransactionId.ToString(),
                UserLanguage = "en",
                CurrencyCode = ((int)request.AmountBreakdown.CurrencyCode).ToString(),
                CurrencyFraction = "2",
                CurrencyAlpha = request.AmountBreakdown.CurrencyCode.ToString(),
                TicketType = "3",
                POSCapabilities = "3111010000"
            };
        }

        private string GenerateMessageId()
        {
            // The 16 GUID bytes encode to 24 Base64 characters. Stripping '+', '/' and '=' leaves
            // letters and digits, and the first 9 of those form the id.
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace("+", "").Replace("/", "").Replace("=", "").Substring(0, 9);
        }

        private static string AmountConversion(decimal amount)
        {
            // Converts to minor units. Convert.ToInt32 rounds half to even, so 12.345 becomes
            // 1234.5 and then "1234". ResponseHandler divides by 100 to read amounts back.
            return Convert.ToInt32(amount * 100).ToString();
        }

        /// <summary>
        /// Always throws after logging, so callers continue past a check only when the check
        /// passes.
        /// </summary>
        private void LogErrorAndThrow(string message)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, message);
            throw new EAException(EAException.EAErrorCode.Unknown, message);
        }

        #endregion
    }
}

/*
 * Acts as a cashier-side client that picks one of several connection handlers and sends request
 * messages over it to the POS. The messages cover payment, split payment, inquiry, wallet inquiry,
 * refund, void and a combined void-or-refund. Each request method reads credentials from the
 * config unless the caller gives both a username and a password. It builds a header and body with
 * a signature, serializes them to JSON, checks the link, blocks on the reply and deserializes it.
 * `Connect` or `SetCurrentConnection` must succeed first, because every send goes through
 * `currentConnection`. Refund and void calls may first run an order-id inquiry over that same
 * connection to look up the FCRN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvoTo.Enum;
using GarvoTo.Utilities;
using TelreVia.Models;
using TelreVia.Utilities;
using DrabeRel.Interfaces;
using Newtonsoft.Json;

namespace GarvoTo
{
    /// <summary>
    /// Implements `ICashierHandler`; an instance holds one selected connection at a time, and every
    /// request method uses it.
    /// </summary>
    public class CashierHandler : ICashierHandler
    {
        /// <summary>
        /// Created once in the constructor, and this same instance is placed in the header of every
        /// request this handler builds.
        /// </summary>
        private CustomPropertiesModel customProperties;
        /// <summary>
        /// Kept in the order given; `Connect` tries the handlers in exactly this order.
        /// </summary>
        private IConnectionHandler[] enabledConnections;
        /// <summary>
        /// Stays null until `Connect` or `SetCurrentConnection` succeeds; while it is null,
        /// `IsConnected` reports false and every request method throws before sending.
        /// </summary>
        private IConnectionHandler currentConnection;

        /// <summary>
        /// The array reference is stored as given, not copied. The custom properties carry the
        /// build version string, so every later header reports it.
        /// </summary>
        public CashierHandler(IConnectionHandler[] enabledConnections)
        {
            this.enabledConnections = enabledConnections;
            customProperties = new CustomPropertiesModel { paymentSdkDotNetVersion = VersionUtility.GetBuildVersion().ToString() };
        }

        /// <summary>
        /// Returns true as soon as one handler is usable and makes that handler current. If none is
        /// usable, it returns false and leaves `currentConnection` as it was.
        /// </summary>
        public bool Connect()
        {
            ConsoleUtility.DarkYellow("Connecting ...");

            // With no handlers at all, the method returns false at once, before any attempt or
            // pause.
            if (enabledConnections.Count() == 0)
            {
                ConsoleUtility.Red("All Connectivity methods are disabled, please enable at least one connectivity");
                return false;
            }

            var connected = false;
            for (var i = 0; i < enabledConnections.Count(); i++)
            {
                // A handler that is already connected is taken as is, and its `Connect` is not
                // called. Only a disconnected handler gets a connect attempt.
                connected = enabledConnections.ElementAt(i).IsConnected() || enabledConnections.ElementAt(i).Connect();
                if (connected)
                {
                    currentConnection = enabledConnections.ElementAt(i);
                    break;
                }

                // The 500 pause follows every failed handler, including the last one. With three
                // handlers where the first two fail and the third connects, the loop sleeps twice.
                // If all three fail, it sleeps three times before returning false.
                System.Threading.Thread.Sleep(500);
            }

            return connected;
        }

        /// <summary>
        /// Accepts the handler only if it reports itself connected at this moment; otherwise the
        /// current connection is left unchanged. The handler does not have to be one of
        /// `enabledConnections`.
        /// </summary>
        public bool SetCurrentConnection(IConnectionHandler connectionHandler)
        {
            if (connectionHandler.IsConnected())
            {
                currentConnection = connectionHandler;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when no connection was ever chosen. Otherwise it returns the handler's own
        /// result, and `currentConnection` keeps pointing at that handler afterwards.
        /// </summary>
        public bool Disconnect()
        {
            if (currentConnection == null)
            {
                return false;
            }
            return currentConnection.Disconnect();
        }

        /// <summary>
        /// Called by every request method just before sending. Its return value is the handler's
        /// answer alone; the connection name only decides whether the green or red message is
        /// printed.
        /// </summary>
        public bool IsConnected()
        {
            ConsoleUtility.Yellow("Checking Connectivity ...");

            if (currentConnection == null)
            {
                ConsoleUtility.Red("POS is Disconnected");
                return false;
            }

            var result = currentConnection.IsConnected();

            // A connected handler whose name is empty still returns true here, but the console
            // shows "POS is Disconnected".
            if (result && 
                !string.IsNullOrEmpty(currentConnection.CurrentConnectionName()))
            {
                ConsoleUtility.Green($"POS is Connected to [{currentConnection.CurrentConnectionType()}] {currentConnection.CurrentConnectionName()}");
            }
            else
            {
                ConsoleUtility.Red("POS is Disconnected");
            }
            return result;
        }

        public IConnectionHandler GetCurrentConnection()
        {
            return currentConnection;
        }

        /// <summary>
        /// Goes to `ConfigUtility.GetConfig` on every call, so each request method reads the
        /// configuration afresh when it starts.
        /// </summary>
        public ConfigModel GetConfiguration()
        {
            var configModel = ConfigUtility.GetConfig();

            return configModel;
        }

        /// <summary>
        /// Returns the `paymentOptions` list held by the config model returned by
        /// `GetConfiguration`.
        /// </summary>
        public List<PaymentOption> GetPaymentOptions()
        {
            var configModel = GetConfiguration();

            return configModel.paymentOptions;
        }

        /// <summary>
        /// Builds and sends a purchase message and returns the deserialized reply. It throws
        /// `EmptyResponseException` when the link is down or the reply is not valid JSON.
        /// </summary>
        public PaymentResponseVm PaymentRequest(
            double? amount = null,
            string currency = "EGP",
            string paymentOptionCode = null,
            bool displayInvoice = true,
            string serviceProvider = null,
            string orderId = null,
            string promoCode = null,
            BillingAccount billingAccount = null,
            Enum.TermsAction termsAction = Enum.TermsAction.model_1,
            bool receipt = true,
            bool autoConfirm = true,
            string consumedPoints = null,
            Enum.LoyaltyAuthMethod loyaltyAuthMethod = Enum.LoyaltyAuthMethod.otp,
            string loyaltyId = null,
            string walletNumber = null,
            string groupReferenceNumber = null,
            string username = null,
            string password = null,
            Dictionary<string, object> extraParameters = null)
        {
            var configModel = GetConfiguration();
            // Looks up the configured option by code and service provider. It may return null,
            // which is why every later use goes through `?.`.
            var paymentOption = ConfigUtility.GetPaymentOption(paymentOptionCode, serviceProvider);

            var authenticationSettingsModel = GetAuthenticationModel(configModel.settings.authenticationSettings, username, password);

            // This format gives an 18-character timestamp, while the inquiry methods use a
            // 14-character one without the fraction digits. The same value goes into the header
            // and into the signed text.
            var clientTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            var guid = Guid.NewGuid();

            var paymentRequestVm = new PaymentRequestVm
            {
                header = new RequestHeader()
                {
                    username = authenticationSettingsModel.username,
                    password = authenticationSettingsModel.password.Encryption(),
                    messageCode = Enum.MessageCode.PAYMENT.GetDescription(),
                    clientTimestamp = clientTimeStamp,
                    requestUuid = guid,
                    type = "MCC",
                    customProperties = this.customProperties
                },
                body = new PaymentRequestBody
                {
                    amount = amount,
                    walletNumber = walletNumber.NotBlankValue(),
                    currency = currency.NotBlankValue(),
                    printReceipt = receipt,
                    paymentOption = paymentOptionCode.NotBlankValue(),
                    promoCode = promoCode.NotBlankValue(),
                    signature = (authenticationSettingsModel.username + authenticationSettingsModel.password + clientTimeStamp + guid + amount).Encryption(),
                    orderId = orderId.NotBlankValue(),
                    groupReferenceNumber = groupReferenceNumber.NotBlankValue(),
                    billingAccount = billingAccount,
                    autoConfirm = autoConfirm,
                    displayInvoice = displayInvoice,
                    operationModel = "model1",
                    termsAction = termsAction.ToString(),
                    loyaltyAuthMethod = loyaltyAuthMethod.ToString(),
                    loyaltyId = loyaltyId.NotBlankValue()

                }
            };

            // A `btc` block from the configured option takes precedence over the service provider.
            // The provider is written into the body only when the option has no `btc`.
            if (paymentOption?.btc is not null)
                paymentRequestVm.body.btc = paymentOption.btc.purchase;
            else if (serviceProvider is not null)
                paymentRequestVm.body.serviceProvider = serviceProvider;

            // This list stays empty here, so no property is dropped from the JSON;
            // `extraParameters` is still passed to the serializer.
            var ignoredPropertiesForInputTextMemberInObjectJson = new List<string>();

            var request = paymentRequestVm.ToSerializeJson(ignoredPropertiesForInputTextMemberInObjectJson, extraParameters);

            ConsoleUtility.DarkYellow("PaymentResponseVm - Base Request is :" + request);

            // The value is passed to `SendCommandAndGetResult`, which gives it its unit. It is
            // raised to 400000 only when the configured option's code, not the raw
            // `paymentOptionCode` argument, is "wallet", "qr" or "r2p".
            int commandTimeout = 300000;

            if (paymentOption?.code == "wallet" || paymentOption?.code == "qr" || paymentOption?.code == "r2p")
            {
                commandTimeout = 400000;
            }

            // The request has already been built and logged at this point. If the link is down, it
            // is never sent, and the same exception type as for an empty reply is thrown.
            if (!this.IsConnected())
            {
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            // `GetAwaiter().GetResult()` blocks this thread until the send completes. Any
            // exception from the task reaches the caller as is, not wrapped in an
            // `AggregateException`.
            var response = currentConnection.SendCommandAndGetResult(request, commandTimeout).GetAwaiter().GetResult();

            PaymentResponseVm messageResult = null;
            if (response.IsValidJson())
            {
                // For logging, the reply has NUL characters stripped and is serialized again.
                ConsoleUtility.WriteLine("PaymentResponseVm - Base Response is :" + response.Replace("\0", "").ToSerializeJson(), ConsoleColor.White);
                // Before deserializing, the code removes every backslash-quote pair from the raw
                // reply.
                messageResult = JsonConvert.DeserializeObject<PaymentResponseVm>(response.Replace("\\\"", ""));
            }
            else
            {
                // A reply that is not valid JSON drops the link before throwing, so the next
                // request fails at `IsConnected` unless the caller connects again.
                Disconnect();
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            return messageResult;
        }

        /// <summary>
        /// Works like `PaymentRequest`, but the payment option is fixed to "split_payment" and
        /// there are no provider, `btc`, wallet or loyalty fields. The timeout is always 400000.
        /// </summary>
        public SplitPaymentResponseVm SplitPaymentRequest(
            double totalAmount,
            string currency = "EGP",
            bool receipt = true,
            bool displayInvoice = true,
            string merchantOrderId = null,
            string username = null,
            string password = null,
            Dictionary<string, object> extraParameters = null)
        {
            var configModel = GetConfiguration();

            var authenticationSettingsModel = GetAuthenticationModel(configModel.settings.authenticationSettings, username, password);

            var clientTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            var guid = Guid.NewGuid();

            var splitPaymentRequestVm = new SplitPaymentRequestVm
            {
                header = new RequestHeader()
                {
                    username = authenticationSettingsModel.username,
                    password = authenticationSettingsModel.password.Encryption(),
                    messageCode = Enum.MessageCode.PAYMENT.GetDescription(),
                    clientTimestamp = clientTimeStamp,
                    requestUuid = guid,
                    type = "MCC",
                    customProperties = this.customProperties
                },
                body = new PaymentRequestBody
                {
                    amount = totalAmount,
                    currency = currency.NotBlankValue(),
                    printReceipt = receipt,
                    paymentOption = "split_payment",
                    signature = (authenticationSettingsModel.username + authenticationSettingsModel.password + clientTimeStamp + guid + totalAmount.ToString()).Encryption(),
                    orderId = merchantOrderId.NotBlankValue(),
                    displayInvoice = displayInvoice,
                    operationModel = "model1"
                }
            };

            var ignoredPropertiesForInputTextMemberInObjectJson = new List<string>();

            var request = splitPaymentRequestVm.ToSerializeJson(ignoredPropertiesForInputTextMemberInObjectJson, extraParameters);
            ConsoleUtility.DarkYellow("SplitPaymentResponseVm - Base Request is :" + request);

            int commandTimeout = 400000;

            if (!this.IsConnected())
            {
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            var response = currentConnection.SendCommandAndGetResult(request, commandTimeout).GetAwaiter().GetResult();

            SplitPaymentResponseVm messageResult = null;
            if (response.IsValidJson())
            {
                ConsoleUtility.WriteLine("SplitPaymentResponseVm - Base Response is :" + response.Replace("\0", "").ToSerializeJson(), ConsoleColor.White);
                messageResult = JsonConvert.DeserializeObject<SplitPaymentResponseVm>(response.Replace("\\\"", ""));
            }
            else
            {
                Disconnect();
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            return messageResult;
        }

        /// <summary>
        /// Delegates to `PaymentInquiry` with `orderId` forced to null, so the lookup runs by FCRN.
        /// </summary>
        public PaymentInquiryResponseVm PaymentInquirybyFCRN(
            bool invoice,
            string fcrn,
            string fromDate,
            string toDate,
            bool receipt = true,
            bool autoConfirm = true,
            string username = null, 
            string password = null,
            Dictionary<string, object> extraParameters = null)
        {
            return PaymentInquiry(invoice, fromDate, toDate, receipt,
                orderId: null,
                fcrn: fcrn,
                autoConfirm: autoConfirm,
                username: username,
                password: password,
                extraParameters: extraParameters);
        }

        /// <summary>
        /// Delegates to `PaymentInquiry` with `fcrn` forced to null. `GetFCRN` also uses this
        /// method to turn a purchase order id into an FCRN.
        /// </summary>
        public PaymentInquiryResponseVm PaymentInquirybyOrderId(bool invoice,
            string fromDate,
            string toDate,
            string orderId = null,
            bool receipt = true,
            bool autoConfirm = true,
            string username = null,
            string password = null,
            Dictionary<string, object> extraParameters = null)
        {
            return PaymentInquiry(invoice, fromDate, toDate, receipt,
                orderId: orderId,
                fcrn: null,
                autoConfirm: autoConfirm,
                username: username,
                password: password,
                extraParameters: extraParameters);
        }

        /// <summary>
        /// Sends an inquiry message and returns the deserialized reply, with the same link and
        /// reply checks as the other requests.
        /// </summary>
        public PaymentInquiryResponseVm PaymentInquiry(
            bool invoice,
            string fromDate,
            string toDate,
            bool receipt = true,
            string orderId = null,
            string fcrn = null,
            bool autoConfirm = true,
            string username = null,
            string password = null,
            Dictionary<string, object> extraParameters = null)
        {
            // Any non-null `orderId`, even an empty one, selects "ORDER_ID" and makes the lookup
            // ignore `fcrn`. For example, passing both "A1" as order id and an FCRN sends "A1"
            // with `idType` "ORDER_ID".
            string idType = orderId is not null ? "ORDER_ID" : "FCRN";
            string transactionId = orderId ?? fcrn;
            // `extraInfo` is "FCRN" only for order-id lookups, and null for FCRN lookups.
            string extraInfo = orderId is not null ? "FCRN" : null;

            // Unlike the payment and refund messages, this timestamp has no fraction digits and is
            // 14 characters long.
            var clientTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            var guid = Guid.NewGuid();

            var configModel = GetConfiguration();
            var authenticationSettingsModel = GetAuthenticationModel(configModel.settings.authenticationSettings, username, password);

            var paymentInquiryRequestVm = new PaymentInquiryRequestVm
            {
                header = new RequestHeader()
                {
                    username = authenticationSettingsModel.username,
                    password = authenticationSettingsModel.password.Encryption(),
                    messageCode = Enum.MessageCode.INQUIRY.GetDescription(),
                    clientTimestamp = clientTimeStamp,
                    requestUuid = guid,
                    type = "MCC",
                    customProperties = this.customProperties
                },
                body = new PaymentInquiryRequestBody
                {
                    displayInvoice = invoice,
                    idType = idType,
                    extraInfo = extraInfo.NotBlankValue(),
                    printReceipt = receipt,
                    transactionId = transactionId.NotBlankValue(),
                    signature = (authenticationSettingsModel.username + authenticationSettingsModel.password + clientTimeStamp + guid + transactionId).Encryption(),
                    fromDate = fromDate.NotBlankValue(),
                    toDate = toDate.NotBlankValue(),
                    autoConfirm = autoConfirm
                }
            };

            var request = paymentInquiryRequestVm.ToSerializeJson(extraParameters: extraParameters);
            ConsoleUtility.DarkYellow("PaymentInquiryResponseVm - Base Request is :" + request);


            if (!this.IsConnected())
            {
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            var response = currentConnection.SendCommandAndGetResult(request, 300000).GetAwaiter().GetResult();

            PaymentInquiryResponseVm messageResult = null;
            if (response.IsValidJson())
            {
                ConsoleUtility.WriteLine("PaymentInquiryResponseVm - Base Response is :" + response.Replace("\0", "").ToSerializeJson(), ConsoleColor.White);
                messageResult = JsonConvert.DeserializeObject<PaymentInquiryResponseVm>(response.Replace("\\\"", ""));
            }
            else
            {
                Disconnect();
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            return messageResult;
        }

        /// <summary>
        /// Sends a default-wallet inquiry whose body has no identifiers. Its signature covers only
        /// the username, plain password, timestamp and GUID.
        /// </summary>
        public WalletInquiryResponseVm WalletInquiry(
            bool invoice, 
            bool receipt = true, 
            bool autoConfirm = true,
            string username = null,
            string password = null,
            Dictionary<string, object> extraParameters = null)
        {

            var clientTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            var guid = Guid.NewGuid();
            var configModel = GetConfiguration();
            var authenticationSettingsModel = GetAuthenticationModel(configModel.settings.authenticationSettings, username, password);

            var walletInquiryRequestVm = new WalletInquiryRequestVm
            {
                header = new RequestHeader()
                {
                    username = authenticationSettingsModel.username,
                    password = authenticationSettingsModel.password.Encryption(),
                    messageCode = Enum.MessageCode.DEFAULT_WALLET.GetDescription(),
                    clientTimestamp = clientTimeStamp,
                    requestUuid = guid,
                    type = "MCC",
                    customProperties = this.customProperties
                },
                body = new RequestBody
                {
                    displayInvoice = invoice,
                    printReceipt = receipt,
                    signature = (authenticationSettingsModel.username + authenticationSettingsModel.password + clientTimeStamp + guid).Encryption(),
                    autoConfirm = autoConfirm
                }
            };

            var request = walletInquiryRequestVm.ToSerializeJson(extraParameters: extraParameters);

            ConsoleUtility.DarkYellow("WalletInquiryResponseVm - Base Request is :" + request);

            if (!this.IsConnected())
            {
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            var response = currentConnection.SendCommandAndGetResult(request, 300000).GetAwaiter().GetResult();

            WalletInquiryResponseVm messageResult = null;
            if (response.IsValidJson())
            {
                ConsoleUtility.WriteLine("WalletInquiryResponseVm - Base Response is :" + response.Replace("\0", "").ToSerializeJson(), ConsoleColor.White);
                // Unlike the payment and inquiry paths, this path deserializes the raw reply
                // without removing backslash-quote pairs.
                messageResult = JsonConvert.DeserializeObject<WalletInquiryResponseVm>(response);
            }
            else
            {
                Disconnect();
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            return messageResult;
        }

        /// <summary>
        /// Builds and sends a refund message. The FCRN is resolved before the body is built, which
        /// may itself send an inquiry over the same connection.
        /// </summary>
        public RefundResponseVm RefundRequest(
            double? amount = null,
            string paymentOptionCode = null,
            bool displayInvoice = true,
            string serviceProvider = null,
            string fcrn = null,
            string orderId = null,
            bool receipt = true,
            bool autoConfirm = true,
            string walletNumber = null,
            string username = null,
            string password = null,
            BillingAccount billingAccount = null,
            Enum.TermsAction termsAction = Enum.TermsAction.model_1,
            string purchaseOrderId = null,
            Dictionary<string, object> extraParameters = null)
        {
            var configModel = GetConfiguration();
            // Returns null when no option matches. In that case the `btc`, `bnpl` and
            // timeout-related branches below all fall through.
            var paymentOption = ConfigUtility.GetPaymentOption(paymentOptionCode, serviceProvider);
            var authenticationSettingsModel = GetAuthenticationModel(configModel.settings.authenticationSettings, username, password);
            // An FCRN passed by the caller is used as is. Only when it is empty and
            // `purchaseOrderId` is set does this trigger an order-id inquiry first.
            var transactionFCRN = GetFCRN(fcrn, purchaseOrderId, username, password);

            var clientTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            var guid = Guid.NewGuid();

            var refundRequestVm = new RefundRequestVm
            {
                header = new RequestHeader()
                {
                    username = authenticationSettingsModel.username,
                    password = authenticationSettingsModel.password.Encryption(),
                    messageCode = Enum.MessageCode.VOID_REFUND.GetDescription(),
                    clientTimestamp = clientTimeStamp,
                    requestUuid = guid,
                    type = "MCC",
                    customProperties = this.customProperties
                },
                body = new RefundRequestBody
                {
                    amount = amount,
                    walletNumber = walletNumber.NotBlankValue(),
                    printReceipt = receipt,
                    displayInvoice = displayInvoice,
                    paymentOption = paymentOptionCode.NotBlankValue(),
                    signature = (authenticationSettingsModel.username + authenticationSettingsModel.password + clientTimeStamp + guid + amount + transactionFCRN).Encryption(),
                    transactionFCRN = transactionFCRN.NotBlankValue(),
                    extraInfo = new ExtraInfo(),
                    orderId = orderId.NotBlankValue(),
                    autoConfirm = autoConfirm
                }
            };

            // Names listed here are left out of the serialized JSON, so the body carries either
            // `btc` or `serviceProvider`. When neither branch runs, the list stays empty and both
            // names can appear.
            var ignoredProperties = new List<string>();

            if (paymentOption?.btc is not null)
            {
                // Refunds take the `refund` part of the configured `btc` block, whereas purchases
                // take the `purchase` part.
                refundRequestVm.body.btc = paymentOption.btc.refund;
                ignoredProperties.Add("serviceProvider");
            }
            else if (serviceProvider is not null)
            {
                refundRequestVm.body.serviceProvider = serviceProvider;
                ignoredProperties.Add("btc");
            }

            // Only for the "bnpl" option are `operationModel` and `termsAction` set. A billing
            // account is attached only when both it and its `account` are non-null.
            if (paymentOption?.code == "bnpl")
            {
                if(billingAccount is not null && billingAccount.account is not null)
                {
                    refundRequestVm.body.billingAccount = billingAccount;
                }
                refundRequestVm.body.operationModel = "model1";
                refundRequestVm.body.termsAction = termsAction.ToString();
            }

            ConsoleUtility.DarkYellow("RefundResponseVm - Base Request is :" + refundRequestVm.ToSerializeJson(ignoredProperties, extraParameters));
            if (!this.IsConnected())
            {
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            // The JSON is serialized again for sending, from the same object and inputs that were
            // logged just before.
            var response = currentConnection.SendCommandAndGetResult(refundRequestVm.ToSerializeJson(ignoredProperties, extraParameters), 300000).GetAwaiter().GetResult();

            RefundResponseVm messageResult = null;
            if (response.IsValidJson())
            {
                ConsoleUtility.WriteLine("RefundResponseVm - Base Response is :" + response.Replace("\0", "").ToSerializeJson(), ConsoleColor.White);
                messageResult = JsonConvert.DeserializeObject<RefundResponseVm>(response.Replace("\\\"", ""));
            }
            else
            {
                Disconnect();
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            return messageResult;
        }

        /// <summary>
        /// Sends a void message that carries no amount. Its signature covers the credentials,
        /// timestamp, GUID and FCRN.
        /// </summary>
        public VoidResponseVm VoidRequest(
            string paymentOptionCode = null,
            bool displayinvoice = true,
            string fcrn = null,
            string orderId = null,
            bool receipt = true,
            bool autoConfirm = true,
            string username = null,
            string password = null,
            string purchaseOrderId = null,
            Dictionary<string, object> extraParameters = null)
        {
            var configModel = GetConfiguration();
            // This lookup passes only the code, without a service provider.
            var paymentOption = ConfigUtility.GetPaymentOption(paymentOptionCode);
            var authenticationSettingsModel = GetAuthenticationModel(configModel.settings.authenticationSettings, username, password);
            var transactionFCRN = GetFCRN(fcrn, purchaseOrderId, username, password);

            var clientTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            var guid = Guid.NewGuid();

            var voidRequestVm = new VoidRequestVm
            {
                header = new RequestHeader()
                {
                    username = authenticationSettingsModel.username,
                    password = authenticationSettingsModel.password.Encryption(),
                    messageCode = Enum.MessageCode.VOID.GetDescription(),
                    clientTimestamp = clientTimeStamp,
                    requestUuid = guid,
                    type = "MCC",
                    customProperties = this.customProperties
                },
                body = new VoidRequestBody
                {
                    transactionFCRN = transactionFCRN.NotBlankValue(),
                    printReceipt = receipt,
                    paymentOption = paymentOption?.code.NotBlankValue(),
                    orderId = orderId.NotBlankValue(),
                    displayInvoice = displayinvoice,
                    signature = (authenticationSettingsModel.username + authenticationSettingsModel.password + clientTimeStamp + guid + transactionFCRN).Encryption(),
                    autoConfirm = autoConfirm
                }
            };

            ConsoleUtility.DarkYellow("VoidResponseVm - Base Request is :" + voidRequestVm.ToSerializeJson(extraParameters: extraParameters));
            if (!this.IsConnected())
            {
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            var response = currentConnection.SendCommandAndGetResult(voidRequestVm.ToSerializeJson(extraParameters: extraParameters), 300000).GetAwaiter().GetResult();

            VoidResponseVm messageResult = null;
            if (response.IsValidJson())
            {
                ConsoleUtility.WriteLine("VoidResponseVm - Base Response is :" + response.Replace("\0", "").ToSerializeJson(), ConsoleColor.White);
                // As in `WalletInquiry`, the raw reply is deserialized without removing
                // backslash-quote pairs.
                messageResult = JsonConvert.DeserializeObject<VoidResponseVm>(response);
            }
            else
            {
                Disconnect();
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            return messageResult;
        }

        /// <summary>
        /// Picks a refund or a void from the arguments and sends one message of that kind. It
        /// returns a single response type for both cases.
        /// </summary>
        public VoidOrRefundResponseVm PerformVoidOrRefundRequest(
            string paymentOptionCode = null,
            bool displayInvoice = true,
            string serviceProvider = null,
            string fcrn = null,
            string orderId = null,
            bool receipt = true,
            bool autoConfirm = true,
            string walletNumber = null,
            string username = null,
            string password = null,
            double? amount = null,
            BillingAccount billingAccount = null,
            Enum.TermsAction termsAction = Enum.TermsAction.model_1,
            string purchaseOrderId = null,
            Dictionary<string, object> extraParameters = null)
        {
            var configModel = GetConfiguration();
            var paymentOption = ConfigUtility.GetPaymentOption(paymentOptionCode, serviceProvider);
            var authenticationSettingsModel = GetAuthenticationModel(configModel.settings.authenticationSettings, username, password);
            // A refund is chosen when an amount is given or the option code is "bnpl". With no
            // amount and code "card" it sends a void; with amount 50 it sends a refund. A "bnpl"
            // option with no amount is still sent as a refund, without an amount.
            var isRefund = amount.HasValue || paymentOption?.code == "bnpl";
            var transactionFCRN = GetFCRN(fcrn, purchaseOrderId, username, password);

            var clientTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssffff");
            var guid = Guid.NewGuid();

            var voidOrRefundRequestVm = new VoidOrRefundRequestVm
            {
                header = new RequestHeader()
                {
                    username = authenticationSettingsModel.username,
                    password = authenticationSettingsModel.password.Encryption(),
                    messageCode = isRefund ? Enum.MessageCode.VOID_REFUND.GetDescription() : Enum.MessageCode.VOID.GetDescription(),
                    clientTimestamp = clientTimeStamp,
                    requestUuid = guid,
                    type = "MCC",
                    customProperties = this.customProperties
                },
                body = new VoidOrRefundRequestBody
                {
                    printReceipt = receipt,
                    displayInvoice = displayInvoice,
                    paymentOption = paymentOptionCode.NotBlankValue(),
                    signature = (authenticationSettingsModel.username + authenticationSettingsModel.password + clientTimeStamp + guid + (amount.HasValue ? amount.ToString() : "") + transactionFCRN).Encryption(),
                    transactionFCRN = transactionFCRN.NotBlankValue(),
                    extraInfo = new ExtraInfo(),
                    orderId = orderId.NotBlankValue(),
                    autoConfirm = autoConfirm,
                    walletNumber = walletNumber.NotBlankValue()
                }
            };

            var ignoredProperties = new List<string>();

            // The amount, `btc` or service provider and the `bnpl` fields are set only for
            // refunds. A void leaves `ignoredProperties` empty.
            if (isRefund)
            {
                voidOrRefundRequestVm.body.amount = amount;

                if (paymentOption?.btc is not null)
                {
                    voidOrRefundRequestVm.body.btc = paymentOption?.btc.refund;
                    ignoredProperties.Add("serviceProvider");
                }
                else if (serviceProvider is not null)
                {
                    voidOrRefundRequestVm.body.serviceProvider = serviceProvider;
                    ignoredProperties.Add("btc");
                }

                if (paymentOption?.code == "bnpl")
                {
                    if (billingAccount is not null && billingAccount.account is not null)
                    {
                        voidOrRefundRequestVm.body.billingAccount = billingAccount;
                    }
                    voidOrRefundRequestVm.body.operationModel = "model1";
                    voidOrRefundRequestVm.body.termsAction = termsAction.ToString();
                }
            }

            // The log prefix names the refund or void response type so the console matches the
            // message code that was chosen.
            ConsoleUtility.DarkYellow((isRefund ? "RefundResponseVm - Base Request is :" : "VoidResponseVm - Base Request is :") + voidOrRefundRequestVm.ToSerializeJson(ignoredProperties, extraParameters));
            if (!this.IsConnected())
            {
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            var response = currentConnection.SendCommandAndGetResult(voidOrRefundRequestVm.ToSerializeJson(ignoredProperties, extraParameters), 300000).GetAwaiter().GetResult();
            VoidOrRefundResponseVm messageResult = null;
            if (response.IsValidJson())
            {
                ConsoleUtility.WriteLine((isRefund ? "RefundResponseVm - Base Response is :" : "VoidResponseVm - Base Response is :") + response.Replace("\0", "").ToSerializeJson(), ConsoleColor.White);
                messageResult = JsonConvert.DeserializeObject<VoidOrRefundResponseVm>(response.Replace("\\\"", ""));
            }
            else
            {
                Disconnect();
                throw new DrabeRel.Exceptions.EmptyResponseException("Empty Response From POS");
            }

            return messageResult;
        }

        /// <summary>
        /// Returns `fcrn` when it is non-empty. Otherwise it returns it unchanged (null or empty)
        /// when `purchaseOrderId` is empty. In all other cases it asks the POS by order id for the
        /// FCRN.
        /// </summary>
        private string GetFCRN(string fcrn, string purchaseOrderId, string username, string password)
        {
            var result= fcrn;

            if (!string.IsNullOrEmpty(result))
                return result;

            if (string.IsNullOrEmpty(purchaseOrderId))
                return result;

            try
            {
                ConsoleUtility.Yellow($"Inquiry By OrderId to Get FCRN ...\n");
                // The inquiry sends no invoice, no receipt and empty date strings, and uses the
                // same caller credentials as the outer request.
                var inquriyResult = PaymentInquirybyOrderId(false, "", "", purchaseOrderId, false, true, username, password, null);
                if (inquriyResult is not null)
                {
                    // A non-null reply supplies its `telladorReference` as the FCRN; a null reply
                    // keeps the original value.
                    result = inquriyResult.body.telladorReference;
                }

                return result;
            }
            catch (Exception)
            {
                return result;
            }
        }
        /// <summary>
        /// Caller credentials replace the configured ones only when both are non-empty. A username
        /// "a" with a null password falls back to the config, and "a" is ignored.
        /// </summary>
        private AuthenticationSettingsModel GetAuthenticationModel(AuthenticationSettingsModel authenticationModel, string username = null, string password = null)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                // Without caller credentials and without configured ones, no request can be built,
                // so this throws `AuthenticationNotFoundException`.
                if (authenticationModel is null)
                    throw new Exceptions.AuthenticationNotFoundException("Config file not contain authentication credentials (username & password)");
                return authenticationModel;
            }

            var newAuthenticationModel = new AuthenticationSettingsModel()
            {
                username = username,
                password = password
            };

            return newAuthenticationModel;
        }

    }
}

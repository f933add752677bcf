// Replacement for the Adyen library's service classes that the Adyen plugins call: Terminal API (cloud and local),
// Checkout payments and modifications, and the classic cancel-or-refund. Each posts JSON to the configured endpoint.
using System.Threading;
using System.Threading.Tasks;
using Adyen.ApiSerialization;
using Adyen.Model.Checkout;
using Adyen.Model.Payment;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using Adyen.Security;

namespace Adyen.Service
{
    public interface ITerminalApiSyncService
    {
        Task<SaleToPOIResponse> RequestAsync(SaleToPOIRequest saleToPoiRequest, CancellationToken cancellationToken = default);
    }

    public interface ITerminalApiLocalService
    {
        Task<SaleToPOIResponse> RequestEncryptedAsync(SaleToPOIRequest saleToPoiRequest, EncryptionCredentialDetails encryptionCredentialDetails, CancellationToken cancellationToken = default);
    }

    public interface IPaymentService
    {
        Task<ModificationResult> CancelOrRefundAsync(CancelOrRefundRequest cancelOrRefundRequest = default, CancellationToken cancellationToken = default);
    }

    /// <summary>Cloud Terminal API: the request goes to Config.CloudApiEndPoint, the answer comes back in the same HTTP call.</summary>
    public class TerminalApiSyncService : ITerminalApiSyncService
    {
        private readonly Client _client;
        private readonly SaleToPoiMessageSerializer _serializer;

        public TerminalApiSyncService(Client client, SaleToPoiMessageSerializer saleToPoiMessageSerializer, SaleToPoiMessageSecuredEncryptor saleToPoiMessageSecuredEncryptor, SaleToPoiMessageSecuredSerializer saleToPoiMessageSecuredSerializer)
        {
            _client = client;
            _serializer = saleToPoiMessageSerializer;
        }

        public async Task<SaleToPOIResponse> RequestAsync(SaleToPOIRequest saleToPoiRequest, CancellationToken cancellationToken = default)
        {
            var text = await _client.PostAsync(_client.Config.CloudApiEndPoint, _serializer.Serialize(saleToPoiRequest), false, cancellationToken).ConfigureAwait(false);
            return _serializer.Deserialize(text);
        }
    }

    /// <summary>Local Terminal API: the request goes to Config.LocalTerminalApiEndpoint on the terminal itself.</summary>
    public class TerminalApiLocalService : ITerminalApiLocalService
    {
        private readonly Client _client;
        private readonly SaleToPoiMessageSerializer _serializer;
        private readonly SaleToPoiMessageSecuredEncryptor _encryptor;

        public TerminalApiLocalService(Client client, SaleToPoiMessageSerializer saleToPoiMessageSerializer, SaleToPoiMessageSecuredEncryptor saleToPoiMessageSecuredEncryptor, SaleToPoiMessageSecuredSerializer saleToPoiMessageSecuredSerializer)
        {
            _client = client;
            _serializer = saleToPoiMessageSerializer;
            _encryptor = saleToPoiMessageSecuredEncryptor;
        }

        /// <summary>
        /// Unlike the Adyen library, which encrypts the request with these credentials and decrypts
        /// the reply, this stub posts the serialized JSON with only a key-naming trailer and parses
        /// the reply as plain nexo JSON.
        /// </summary>
        public async Task<SaleToPOIResponse> RequestEncryptedAsync(SaleToPOIRequest saleToPoiRequest, EncryptionCredentialDetails encryptionCredentialDetails, CancellationToken cancellationToken = default)
        {
            var body = _encryptor.AddTrailer(_serializer.Serialize(saleToPoiRequest), encryptionCredentialDetails);
            var text = await _client.PostAsync(_client.Config.LocalTerminalApiEndpoint, body, true, cancellationToken).ConfigureAwait(false);
            return _serializer.Deserialize(text);
        }
    }

    /// <summary>Classic Payment API: POST {CheckoutBase}/cancelOrRefund.</summary>
    public class PaymentService : IPaymentService
    {
        private readonly Client _client;

        public PaymentService(Client client)
        {
            _client = client;
        }

        public async Task<ModificationResult> CancelOrRefundAsync(CancelOrRefundRequest cancelOrRefundRequest = default, CancellationToken cancellationToken = default)
        {
            // The URL is the Checkout base plus /cancelOrRefund, without the API version segment
            // that the Adyen library puts into its Payment API path.
            var text = await _client.PostAsync(_client.CheckoutBase() + "/cancelOrRefund", Json.Write(cancelOrRefundRequest), false, cancellationToken).ConfigureAwait(false);
            return Json.Read<ModificationResult>(text);
        }
    }
}

namespace Adyen.Service.Checkout
{
    using PaymentRequest = Adyen.Model.Checkout.PaymentRequest;
    using PaymentResponse = Adyen.Model.Checkout.PaymentResponse;

    public interface IPaymentsService
    {
        PaymentResponse Payments(PaymentRequest paymentRequest = default);
    }

    /// <summary>Checkout: POST {CheckoutBase}/payments, answered synchronously.</summary>
    public class PaymentsService : IPaymentsService
    {
        private readonly Client _client;

        public PaymentsService(Client client)
        {
            _client = client;
        }

        /// <summary>
        /// The URL has no API version segment, unlike the Adyen library's Checkout paths. The
        /// certificate check is switched off when neither CheckoutEndpoint nor CloudApiEndPoint is
        /// set, which the library does not do.
        /// </summary>
        public PaymentResponse Payments(PaymentRequest paymentRequest = default)
        {
            var local = _client.Config.CheckoutEndpoint == null && _client.Config.CloudApiEndPoint == null;
            var text = _client.PostAsync(_client.CheckoutBase() + "/payments", paymentRequest.ToJson(), local, CancellationToken.None).GetAwaiter().GetResult();
            return Json.Read<PaymentResponse>(text);
        }
    }

    /// <summary>Checkout modifications of an authorised payment: captures and amount updates.</summary>
    public class ModificationsService
    {
        private readonly Client _client;

        public ModificationsService(Client client)
        {
            _client = client;
        }

        public async Task<PaymentCaptureResponse> CaptureAuthorisedPaymentAsync(string paymentPspReference, PaymentCaptureRequest paymentCaptureRequest = default, CancellationToken cancellationToken = default)
        {
            var text = await _client.PostAsync(_client.CheckoutBase() + "/payments/" + paymentPspReference + "/captures", Json.Write(paymentCaptureRequest), false, cancellationToken).ConfigureAwait(false);
            return Json.Read<PaymentCaptureResponse>(text);
        }

        public async Task<PaymentAmountUpdateResponse> UpdateAuthorisedAmountAsync(string paymentPspReference, PaymentAmountUpdateRequest paymentAmountUpdateRequest = default, CancellationToken cancellationToken = default)
        {
            var text = await _client.PostAsync(_client.CheckoutBase() + "/payments/" + paymentPspReference + "/amountUpdates", Json.Write(paymentAmountUpdateRequest), false, cancellationToken).ConfigureAwait(false);
            return Json.Read<PaymentAmountUpdateResponse>(text);
        }
    }
}

// Replacement for the Adyen library's client, configuration, JSON serialisers and transport: it sends the nexo and
// Checkout messages as JSON over HTTP(S) to the endpoints set in Config, so that a local stand-in can answer them.
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Adyen.HttpClient;
using Adyen.Model;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Adyen
{
    public class Config
    {
        public Model.Environment Environment { get; set; }
        public string XApiKey { get; set; }
        /// <summary>The cloud Terminal API endpoint (sync).</summary>
        public string CloudApiEndPoint { get; set; }
        /// <summary>The local terminal endpoint, https://&lt;ip&gt;:&lt;port&gt;/nexo/.</summary>
        public string LocalTerminalApiEndpoint { get; set; }
        /// <summary>Base URL of the Checkout and classic Payment calls; when unset the host of the Terminal API endpoint is used.</summary>
        public string CheckoutEndpoint { get; set; }
        public string LiveEndpointUrlPrefix { get; set; }
        /// <summary>Milliseconds; 0 means the HTTP default.</summary>
        public int Timeout { get; set; }
    }

    public class Client
    {
        public delegate void CallbackLogHandler(string message);

        public event CallbackLogHandler LogCallback;

        public Client(Config config)
        {
            Config = config;
        }

        public Config Config { get; set; }

        internal void LogLine(string message) => LogCallback?.Invoke(message);

        /// <summary>POSTs a JSON body and gives back the response body; a non-success status or a failed connection throws HttpClientException.</summary>
        internal async Task<string> PostAsync(string url, string body, bool acceptAnyCertificate, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new HttpClientException(0, "No endpoint configured", null, null);
            }
            LogLine("Request to " + url + ": " + body);
            var handler = new HttpClientHandler();
            if (acceptAnyCertificate)
            {
                // A terminal on the LAN presents its own certificate, not one a public authority signed.
                handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
            }
            using var http = new System.Net.Http.HttpClient(handler);
            if (Config?.Timeout > 0)
            {
                http.Timeout = TimeSpan.FromMilliseconds(Config.Timeout);
            }
            using var content = new StringContent(body, Encoding.UTF8, "application/json");
            using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            if (!string.IsNullOrEmpty(Config?.XApiKey))
            {
                request.Headers.Add("x-API-key", Config.XApiKey);
            }
            HttpResponseMessage response;
            try
            {
                response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                throw new HttpClientException(0, e.Message, null, e);
            }
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            LogLine("Response from " + url + ": " + (int)response.StatusCode + " " + text);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpClientException((int)response.StatusCode, "HTTP Exception status code: " + (int)response.StatusCode, text, null);
            }
            return text;
        }

        /// <summary>The Checkout base URL: Config.CheckoutEndpoint, else scheme and host of the Terminal API endpoint.</summary>
        internal string CheckoutBase()
        {
            if (!string.IsNullOrEmpty(Config?.CheckoutEndpoint))
            {
                return Config.CheckoutEndpoint.TrimEnd('/');
            }
            var terminal = Config?.CloudApiEndPoint ?? Config?.LocalTerminalApiEndpoint;
            return terminal == null ? null : new Uri(terminal).GetLeftPart(UriPartial.Authority);
        }
    }

    internal static class Json
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter() },
            DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffK",
        };

        internal static string Write(object value) => JsonConvert.SerializeObject(value, Settings);

        internal static T Read<T>(string text) => JsonConvert.DeserializeObject<T>(text, Settings);

        internal static JsonSerializer Serializer => JsonSerializer.Create(Settings);

        /// <summary>A nexo body is named on the wire by its class name; this finds the class of a name.</summary>
        internal static Type NexoType(string name) => typeof(SaleToPOIResponse).Assembly.GetType("Adyen.Model.TerminalApi." + name);

        internal static object ReadNexoBody(JObject holder, params string[] skip)
        {
            var body = holder.Properties().FirstOrDefault(p => !skip.Contains(p.Name) && NexoType(p.Name) != null);
            return body?.Value.ToObject(NexoType(body.Name), Serializer);
        }
    }
}

namespace Adyen.Model
{
    public enum Environment
    {
        Test,
        Live
    }
}

namespace Adyen.HttpClient
{
    /// <summary>An HTTP call that failed: Code is the HTTP status (0 when no answer came), ResponseBody what came back.</summary>
    public class HttpClientException : Exception
    {
        public HttpClientException(int code, string message, string responseBody, Exception innerException)
            : base(message, innerException)
        {
            Code = code;
            ResponseBody = responseBody;
        }

        public int Code { get; }
        public string ResponseBody { get; }
    }
}

namespace Adyen.ApiSerialization
{
    /// <summary>Writes a request as {"SaleToPOIRequest":{"MessageHeader":…,"&lt;Body class name&gt;":…}} and reads a SaleToPOIResponse back.</summary>
    public class SaleToPoiMessageSerializer
    {
        public string Serialize(SaleToPOIMessage message)
        {
            var inner = new JObject();
            inner["MessageHeader"] = JObject.FromObject(message.MessageHeader, Json.Serializer);
            object payload = message.MessagePayload;
            if (payload != null)
            {
                inner[payload.GetType().Name] = JObject.FromObject(payload, Json.Serializer);
            }
            return new JObject { ["SaleToPOIRequest"] = inner }.ToString(Formatting.None);
        }

        public SaleToPOIResponse Deserialize(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var root = JObject.Parse(text);
            // An event the terminal sends instead of an answer comes as a SaleToPOIRequest.
            var inner = (root["SaleToPOIResponse"] ?? root["SaleToPOIRequest"]) as JObject;
            if (inner == null)
            {
                return null;
            }
            return new SaleToPOIResponse
            {
                MessageHeader = inner["MessageHeader"]?.ToObject<MessageHeader>(Json.Serializer),
                MessagePayload = Json.ReadNexoBody(inner, "MessageHeader"),
            };
        }
    }

    /// <summary>Kept for the services' constructors; this replacement sends the message in the clear (see SaleToPoiMessageSecuredEncryptor).</summary>
    public class SaleToPoiMessageSecuredSerializer
    {
    }
}

namespace Adyen.Security
{
    public class EncryptionCredentialDetails
    {
        public int AdyenCryptoVersion { get; set; }
        public string KeyIdentifier { get; set; }
        public string Password { get; set; }
        public int KeyVersion { get; set; }
    }

    /// <summary>
    /// The real library encrypts a local request with the key credentials; this replacement only adds the
    /// SecurityTrailer naming the key (identifier, version, crypto version) and sends the body in the clear.
    /// </summary>
    public class SaleToPoiMessageSecuredEncryptor
    {
        internal string AddTrailer(string serialized, EncryptionCredentialDetails credentials)
        {
            var root = JObject.Parse(serialized);
            root["SaleToPOIRequest"]["SecurityTrailer"] = new JObject
            {
                ["KeyIdentifier"] = credentials?.KeyIdentifier,
                ["KeyVersion"] = credentials?.KeyVersion ?? 0,
                ["AdyenCryptoVersion"] = credentials?.AdyenCryptoVersion ?? 0,
            };
            return root.ToString(Formatting.None);
        }
    }
}

namespace Adyen.Model.TerminalApi
{
    /// <summary>Reads the repeated body, which is named on the wire by its class name.</summary>
    internal class RepeatedResponseMessageBodyConverter : JsonConverter<RepeatedResponseMessageBody>
    {
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, RepeatedResponseMessageBody value, JsonSerializer serializer)
            => throw new NotSupportedException();

        public override RepeatedResponseMessageBody ReadJson(JsonReader reader, Type objectType, RepeatedResponseMessageBody existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var holder = JObject.Load(reader);
            return new RepeatedResponseMessageBody { MessagePayload = Json.ReadNexoBody(holder) };
        }
    }

    [JsonConverter(typeof(RepeatedResponseMessageBodyConverter))]
    public partial class RepeatedResponseMessageBody
    {
    }
}

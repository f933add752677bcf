// Stand-in for the Rapyd e-commerce API (053): HTTP/JSON on 127.0.0.1 under /v1/. Every request
// must carry the access key, salt, timestamp and signature headers, the signature being
// Base64(hex(HMAC-SHA256(secret, method + path + salt + timestamp + access key + secret + body)))
// over the stand-in's own key pair (AccessKey / SecretKey below); a wrong signature is answered
// 401 with an ERROR status. Customers, hosted card pages, payments (saved card, Apple Pay or Google
// Pay token) and refunds are computed from the request: amounts from 500 ask for 3-D Secure
// (next_action 3d_verification with a redirect URL; of those, amounts ending in .31 fail it: the
// webhook is PAYMENT_FAILED, carrying only the customer token and a failure message), amounts
// ending in .13 are declined with an ERROR status, a refund must name a closed payment not refunded yet. Visiting a redirect URL
// (the customer finishing the hosted card page or the 3-D Secure page) makes the stand-in post
// the webhook (CUSTOMER_UPDATED / PAYMENT_COMPLETED) to the service, at the URL in the
// MELVEDEX_RAPYD_WEBHOOK environment variable (default http://127.0.0.1:5077/webhook/Rapyd/Rapyd: the
// service's address in 026 appsettings.json and its route /webhook/Rapyd/{pluginId}, whose last part is
// the id the Rapyd connection was added under with AddPaymentPlugin, here "Rapyd"; like the gateway's
// webhook setting, it names one connection).
// The CUSTOMER_UPDATED webhook lists the customer's saved cards under payment_methods when ListedCards is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class RapydStandIn : IStandIn
    {
        public const string AccessKey = "rak_standin_access";
        public const string SecretKey = "rsk_standin_secret";

        public string Name => "rapyd";

        public int DefaultPort => 8770;

        /// <summary>Where the webhooks go: the service's /webhook/Rapyd/{pluginId}, pluginId being the connection's id.</summary>
        public string WebhookUrl { get; set; } = Environment.GetEnvironmentVariable("MELVEDEX_RAPYD_WEBHOOK") ?? "http://127.0.0.1:5077/webhook/Rapyd/Rapyd";

        /// <summary>The saved cards the CUSTOMER_UPDATED webhook lists under payment_methods.data; none listed when null.</summary>
        public JsonArray ListedCards { get; set; }

        private readonly object _sync = new object();
        private readonly Dictionary<string, string> _customers = new Dictionary<string, string>();
        private readonly Dictionary<string, JsonObject> _payments = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> _pages = new Dictionary<string, JsonObject>();
        private readonly HashSet<string> _refunded = new HashSet<string>();
        private int _port;

        public Task RunAsync(int port, CancellationToken cancellationToken)
        {
            _port = port;
            return HttpListenerServer.RunAsync(port, context => Handle(context), cancellationToken);
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            try
            {
                if (path.StartsWith("/pages/"))
                {
                    CompletePage(context, path.Substring("/pages/".Length));
                    return;
                }
                if (!SignatureValid(request, path, body))
                {
                    Reply(context, 401, Status("ERROR", "UNAUTHENTICATED_API_CALL", "The request signature is not valid"));
                    return;
                }
                var json = Parse(body);
                lock (_sync)
                {
                    // Only two countries are listed in this stub, unlike Rapyd, which lists every
                    // country it supports.
                    if (request.HttpMethod == "GET" && path == "/v1/data/countries")
                        Reply(context, 200, Ok(new JsonArray(new JsonObject { ["iso_alpha2"] = "IS", ["currency_code"] = "ISK" }, new JsonObject { ["iso_alpha2"] = "DE", ["currency_code"] = "EUR" })));
                    else if (request.HttpMethod == "POST" && path == "/v1/customers")
                        CreateCustomer(context, json);
                    else if (request.HttpMethod == "POST" && path == "/v1/hosted/collect/card")
                        HostedCard(context, json);
                    else if (request.HttpMethod == "POST" && path == "/v1/payments")
                        Payment(context, json);
                    else if (request.HttpMethod == "GET" && path.StartsWith("/v1/payments/"))
                    {
                        var id = path.Substring("/v1/payments/".Length);
                        if (_payments.TryGetValue(id, out var payment))
                            Reply(context, 200, Ok(payment.DeepClone()));
                        else
                            Reply(context, 404, Status("ERROR", "ERROR_GET_PAYMENT", $"The payment {id} was not found"));
                    }
                    else if (request.HttpMethod == "POST" && path == "/v1/refunds")
                        Refund(context, json);
                    else
                        Reply(context, 404, Status("ERROR", "NOT_FOUND", path));
                }
            }
            catch (Exception ex)
            {
                Reply(context, 500, Status("ERROR", "INTERNAL_ERROR", ex.Message));
            }
        }

        private void CreateCustomer(HttpListenerContext context, JsonObject json)
        {
            var name = (string)json?["name"];
            if (string.IsNullOrWhiteSpace(name))
            {
                Reply(context, 400, Status("ERROR", "ERROR_CREATE_CUSTOMER", "The name is missing"));
                return;
            }
            var id = "cus_" + Hash(name + _customers.Count).ToString("x8");
            _customers[id] = name;
            Reply(context, 200, Ok(new JsonObject { ["id"] = id, ["name"] = name }));
        }

        private void HostedCard(HttpListenerContext context, JsonObject json)
        {
            var customer = (string)json?["customer"];
            if (customer == null || !_customers.ContainsKey(customer))
            {
                Reply(context, 400, Status("ERROR", "ERROR_HOSTED_PAGE", "The customer is not known"));
                return;
            }
            var id = "hp_card_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            _pages[id] = new JsonObject
            {
                ["type"] = "CUSTOMER_UPDATED",
                ["data"] = new JsonObject { ["id"] = customer, ["name"] = _customers[customer], ["default_payment_method"] = "card_" + Hash(customer).ToString("x8") },
            };
            if (ListedCards != null)
                _pages[id]["data"]["payment_methods"] = new JsonObject { ["data"] = ListedCards.DeepClone() };
            Reply(context, 200, Ok(new JsonObject { ["id"] = id, ["redirect_url"] = $"http://127.0.0.1:{_port}/pages/{id}", ["complete_url"] = (string)json["complete_url"] }));
        }

        private void Payment(HttpListenerContext context, JsonObject json)
        {
            if (json == null || json["amount"] == null || string.IsNullOrEmpty((string)json["currency"]))
            {
                Reply(context, 400, Status("ERROR", "ERROR_CREATE_PAYMENT", "The amount and currency are required"));
                return;
            }
            var amount = decimal.Parse(json["amount"].ToString(), CultureInfo.InvariantCulture);
            var cents = (int)(amount * 100 % 100);
            var method = json["payment_method"];
            string type, last4, name;
            if (method is JsonObject wallet)
            {
                type = (string)wallet["type"];
                var token = wallet["digital_wallet"]?["details"]?["token"]?.ToJsonString() ?? "";
                last4 = (Hash(token) % 10000).ToString("D4");
                name = (string)wallet["digital_wallet"]?["type"];
            }
            else
            {
                var card = method?.ToString();
                if (string.IsNullOrEmpty(card) || !card.StartsWith("card_"))
                {
                    Reply(context, 400, Status("ERROR", "ERROR_CREATE_PAYMENT", "The payment method is not valid"));
                    return;
                }
                type = "is_visa_card";
                last4 = (Hash(card) % 10000).ToString("D4");
                name = "Card Holder";
            }
            if (cents == 13)
            {
                Reply(context, 200, Status("ERROR", "ERROR_PAYMENT_DECLINED", "Do not honor"));
                return;
            }
            var id = "payment_" + Guid.NewGuid().ToString("N").Substring(0, 16);
            var secure = amount >= 500m;
            var payment = new JsonObject
            {
                ["id"] = id,
                ["amount"] = amount,
                ["currency_code"] = (string)json["currency"],
                ["status"] = secure ? "ACT" : "CLO",
                ["next_action"] = secure ? "3d_verification" : "not_applicable",
                ["redirect_url"] = secure ? $"http://127.0.0.1:{_port}/pages/{id}" : "",
                ["customer_token"] = "cus_" + Hash(id).ToString("x8"),
                ["payment_method_data"] = new JsonObject
                {
                    ["id"] = method is JsonObject ? "other_" + Hash(id).ToString("x8") : method.ToString(),
                    ["type"] = type,
                    ["name"] = name,
                    ["last4"] = last4,
                    ["expiration_month"] = "12",
                    ["expiration_year"] = "28",
                    ["metadata"] = new JsonObject(),
                },
            };
            _payments[id] = payment;
            if (secure)
            {
                _pages[id] = cents == 31
                    ? new JsonObject { ["type"] = "PAYMENT_FAILED", ["data"] = new JsonObject { ["customer_token"] = payment["customer_token"].DeepClone(), ["failure_message"] = "3-D Secure authentication failed" } }
                    : new JsonObject { ["type"] = "PAYMENT_COMPLETED", ["data"] = payment.DeepClone() };
            }
            Reply(context, 200, Ok(payment.DeepClone()));
        }

        private void Refund(HttpListenerContext context, JsonObject json)
        {
            var paymentId = (string)json?["payment"];
            if (paymentId == null || !_payments.TryGetValue(paymentId, out var payment) || (string)payment["status"] != "CLO")
            {
                Reply(context, 200, Status("ERROR", "ERROR_CREATE_REFUND", "The payment is not closed or not known"));
                return;
            }
            // Each payment can be refunded just once and always in full here, since any amount in
            // the request is ignored and the payment's whole amount is returned, unlike Rapyd,
            // which takes an amount and allows several partial refunds up to the payment's total.
            if (!_refunded.Add(paymentId))
            {
                Reply(context, 200, Status("ERROR", "ERROR_CREATE_REFUND", "The payment was refunded already"));
                return;
            }
            Reply(context, 200, Ok(new JsonObject { ["id"] = "refund_" + Guid.NewGuid().ToString("N").Substring(0, 16), ["payment"] = paymentId, ["amount"] = payment["amount"].DeepClone(), ["currency"] = (string)payment["currency_code"], ["status"] = "Completed" }));
        }

        /// <summary>The customer finished a hosted page: the payment closes and the webhook goes to the service.</summary>
        private void CompletePage(HttpListenerContext context, string id)
        {
            JsonObject webhook;
            lock (_sync)
            {
                if (!_pages.Remove(id, out webhook))
                {
                    Reply(context, 404, Status("ERROR", "NOT_FOUND", id));
                    return;
                }
                if (_payments.TryGetValue(id, out var payment))
                    payment["status"] = (string)webhook["type"] == "PAYMENT_FAILED" ? "ERR" : "CLO";
            }
            webhook["id"] = "wh_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            webhook["status"] = "NEW";
            webhook["created_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var target = WebhookUrl;
            _ = Task.Run(async () =>
            {
                try
                {
                    using var client = new HttpClient();
                    // The webhook goes out with no salt, timestamp or signature headers in this
                    // stub, unlike Rapyd, which signs the webhooks it sends.
                    await client.PostAsync(target, new StringContent(webhook.ToJsonString(), Encoding.UTF8, "application/json"));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"rapyd: webhook to {target} failed: {ex.Message}");
                }
            });
            Reply(context, 200, new JsonObject { ["done"] = true });
        }

        private static bool SignatureValid(HttpListenerRequest request, string path, string body)
        {
            var salt = request.Headers["salt"];
            var timestamp = request.Headers["timestamp"];
            // The timestamp is only checked for being present, never for its age, in this stub,
            // unlike Rapyd, which refuses a request whose timestamp is more than 60 seconds away
            // from its own clock.
            if (request.Headers["access_key"] != AccessKey || string.IsNullOrEmpty(salt) || string.IsNullOrEmpty(timestamp))
                return false;
            var toSign = request.HttpMethod.ToLowerInvariant() + path + salt + timestamp + AccessKey + SecretKey + (body == "{}" ? "" : body);
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SecretKey));
            var hex = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(toSign))).ToLowerInvariant();
            return request.Headers["signature"] == Convert.ToBase64String(Encoding.UTF8.GetBytes(hex));
        }

        private static JsonObject Ok(JsonNode data) => new JsonObject { ["status"] = new JsonObject { ["status"] = "SUCCESS", ["error_code"] = "", ["operation_id"] = Guid.NewGuid().ToString() }, ["data"] = data };

        private static JsonObject Status(string status, string code, string message) => new JsonObject { ["status"] = new JsonObject { ["status"] = status, ["error_code"] = code, ["message"] = message, ["operation_id"] = Guid.NewGuid().ToString() } };

        private static JsonObject Parse(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return null;
            var node = JsonNode.Parse(body);
            if (node is JsonValue value && value.TryGetValue<string>(out var inner))
                node = JsonNode.Parse(inner);
            return node as JsonObject;
        }

        private static void Reply(HttpListenerContext context, int status, JsonObject body)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        private static int Hash(string text)
        {
            int hash = 17;
            foreach (var c in text ?? "")
                hash = unchecked(hash * 31 + c) & 0x7fffffff;
            return hash;
        }
    }
}

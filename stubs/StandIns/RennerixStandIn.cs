// Stand-in for the Rennerix cloud "POS link" API and its sign-in service (part 054), over HTTP on
// 127.0.0.1: the OAuth device-code flow (/oauth/v2/device, the verification link /activate, the token
// endpoint /oauth/v2/oauth-token with device_code and refresh_token grants) and the POS link routes
// (stores, terminals, payment requests, refunds, cancel). Every /poslink call needs a bearer token it
// issued. A payment request runs on the "terminal" for 900 ms, then ends SUCCESSFUL, or FAILED when the
// amount's last two digits are 51, or CANCELLED when a cancel came first.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class RennerixStandIn : IStandIn
    {
        /// <summary>The account's store and the terminal in it, as the list routes answer them.</summary>
        public const string StoreId = "5b0c3a52-8d1e-4f7a-9c21-3e6f0d4a7b10";
        public const string TerminalId = "c7e2f9a4-1b3d-4e58-a6f0-92d4b8e1c305";
        public const string OtherStoreId = "0e9d7c6b-5a4f-4321-8fed-cba987654321";

        public string Name => "rennerix";
        public int DefaultPort => 8054;

        private sealed class Device
        {
            public string DeviceCode, UserCode, ClientId, ClientSecret;
            public bool Approved;
        }

        private sealed class Payment
        {
            public string Id, StoreId, TerminalId, Currency, Reference, GatewayPaymentId, Status, StatusReason, CreatedAt;
            public int Amount, Tip, Refunded;
            public DateTime Started;
            public bool CancelRequested;
        }

        private readonly ConcurrentDictionary<string, Device> devices = new ConcurrentDictionary<string, Device>();
        private readonly ConcurrentDictionary<string, string> accessTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> refreshTokens = new ConcurrentDictionary<string, string>();
        private readonly List<Payment> payments = new List<Payment>();
        private int counter;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Handle(context, port), cancellationToken);

        private void Handle(HttpListenerContext context, int port)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int status;
            string answer;
            try
            {
                (status, answer) = Route(request.HttpMethod, request.Url.AbsolutePath.TrimEnd('/'), request, body, port);
            }
            catch (Exception e)
            {
                (status, answer) = (400, Error("BAD_REQUEST", e.Message));
            }
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = answer.StartsWith("{") ? "application/json" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, string) Route(string method, string path, HttpListenerRequest request, string body, int port)
        {
            if (method == "POST" && path == "/oauth/v2/device") return DeviceCode(Form(body), port);
            if (method == "GET" && path == "/activate") return Activate(request.QueryString["user_code"]);
            if (method == "POST" && path == "/oauth/v2/oauth-token") return Token(Form(body), request.Headers["Authorization"]);
            if (!path.StartsWith("/poslink/")) return (404, Error("NOT_FOUND", "No route " + path));

            var auth = request.Headers["Authorization"] ?? string.Empty;
            if (!auth.StartsWith("Bearer ") || !accessTokens.ContainsKey(auth.Substring(7)))
            {
                return (401, Error("UNAUTHORIZED", "The access token is missing, expired or revoked"));
            }

            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (method == "GET" && path == "/poslink/v1/stores")
            {
                var stores = new JsonArray(Store(StoreId, "Main street"), Store(OtherStoreId, "Harbour"));
                return (200, new JsonObject { ["Stores"] = stores }.ToJsonString());
            }
            if (method == "GET" && parts.Length == 5 && parts[2] == "stores" && parts[4] == "terminals")
            {
                if (parts[3] != StoreId && parts[3] != OtherStoreId) return (404, Error("NOT_FOUND", "Unknown store"));
                var terminals = new JsonArray();
                if (parts[3] == StoreId)
                {
                    terminals.Add(new JsonObject { ["terminal_id"] = TerminalId, ["terminal_name"] = "Till 1", ["serial_number"] = "RX" + TerminalId.Substring(0, 8) });
                }
                return (200, new JsonObject { ["terminals"] = terminals }.ToJsonString());
            }
            if (method == "POST" && path == "/poslink/v1/payment-requests") return StartPayment(body);
            if (method == "GET" && path == "/poslink/v1/payment-requests") return ListPayments(request);
            if (method == "GET" && parts.Length == 4 && parts[2] == "payment-requests") return GetPayment(parts[3]);
            if (method == "PATCH" && parts.Length == 4 && parts[1] == "v2" && parts[2] == "payment-requests") return CancelPayment(parts[3], body);
            if (method == "POST" && path == "/poslink/v1/refunds") return Refund(body);
            return (404, Error("NOT_FOUND", "No route " + method + " " + path));
        }

        private (int, string) DeviceCode(Dictionary<string, string> form, int port)
        {
            if (!form.TryGetValue("client_id", out var clientId) || string.IsNullOrEmpty(clientId) ||
                !form.TryGetValue("client_secret", out var secret) || string.IsNullOrEmpty(secret))
            {
                return (401, new JsonObject { ["error"] = "invalid_client" }.ToJsonString());
            }
            var n = Interlocked.Increment(ref counter);
            var device = new Device
            {
                DeviceCode = "dc-" + Guid.NewGuid().ToString("N"),
                UserCode = "RX" + (n * 7919 % 100000).ToString("D5"),
                ClientId = clientId,
                ClientSecret = secret
            };
            devices[device.DeviceCode] = device;
            var link = $"http://127.0.0.1:{port}/activate?user_code={device.UserCode}";
            return (200, new JsonObject
            {
                ["device_code"] = device.DeviceCode,
                ["user_code"] = device.UserCode,
                ["verification_uri_complete"] = link,
                ["verification_url_complete"] = link,
                ["qr_code"] = Convert.ToBase64String(Encoding.ASCII.GetBytes(link))
            }.ToJsonString());
        }

        private (int, string) Activate(string userCode)
        {
            var device = devices.Values.FirstOrDefault(d => d.UserCode == userCode);
            if (device == null) return (404, "Unknown code");
            device.Approved = true;
            return (200, "Device " + userCode + " is now linked");
        }

        private (int, string) Token(Dictionary<string, string> form, string authorization)
        {
            form.TryGetValue("grant_type", out var grant);
            if (grant == "urn:ietf:params:oauth:grant-type:device_code")
            {
                if (!form.TryGetValue("device_code", out var code) || !devices.TryGetValue(code, out var device) ||
                    form.GetValueOrDefault("client_id") != device.ClientId || form.GetValueOrDefault("client_secret") != device.ClientSecret)
                {
                    return (400, new JsonObject { ["error"] = "invalid_grant" }.ToJsonString());
                }
                if (!device.Approved) return (400, new JsonObject { ["error"] = "authorization_pending" }.ToJsonString());
                devices.TryRemove(code, out _);
                return (200, IssueTokens(device.ClientId + ":" + device.ClientSecret));
            }
            if (grant == "refresh_token")
            {
                var client = authorization != null && authorization.StartsWith("Basic ")
                    ? Encoding.ASCII.GetString(Convert.FromBase64String(authorization.Substring(6)))
                    : null;
                if (!form.TryGetValue("refresh_token", out var refresh) || !refreshTokens.TryGetValue(refresh, out var owner) || owner != client)
                {
                    return (400, new JsonObject { ["error"] = "invalid_grant" }.ToJsonString());
                }
                refreshTokens.TryRemove(refresh, out _);
                foreach (var old in accessTokens.Where(t => t.Value == refresh).Select(t => t.Key).ToList()) accessTokens.TryRemove(old, out _);
                return (200, IssueTokens(client));
            }
            return (400, new JsonObject { ["error"] = "unsupported_grant_type" }.ToJsonString());
        }

        private string IssueTokens(string client)
        {
            var access = "at-" + Guid.NewGuid().ToString("N");
            var refresh = "rt-" + Guid.NewGuid().ToString("N");
            refreshTokens[refresh] = client;
            accessTokens[access] = refresh;
            return new JsonObject { ["access_token"] = access, ["refresh_token"] = refresh, ["token_type"] = "Bearer" }.ToJsonString();
        }

        private (int, string) StartPayment(string body)
        {
            var json = JsonNode.Parse(body);
            var store = (string)json["store_id"];
            var terminal = (string)json["terminal_id"];
            if (store != StoreId || terminal != TerminalId) return (400, Error("INVALID_TERMINAL", "The terminal is not in the store"));
            if ((string)json["transaction_type"] != "SALE") return (400, Error("INVALID_TYPE", "Only SALE is supported"));
            var amount = json["requested_amount"];
            var value = (int)amount["amount"];
            if (value <= 0) return (400, Error("INVALID_AMOUNT", "The amount must be positive"));
            var n = Interlocked.Increment(ref counter);
            var payment = new Payment
            {
                Id = "pr-" + n.ToString("D6") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8),
                StoreId = store,
                TerminalId = terminal,
                Amount = value,
                Tip = (int?)amount["tip"] ?? 0,
                Currency = (string)amount["currency"],
                Reference = (string)json["merchant_reference"],
                Status = "NEW",
                Started = DateTime.UtcNow,
                CreatedAt = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
            };
            lock (payments) payments.Add(payment);
            return (201, ToJson(payment).ToJsonString());
        }

        private (int, string) GetPayment(string id)
        {
            Payment payment;
            lock (payments) payment = payments.LastOrDefault(p => p.Id == id) ?? payments.LastOrDefault(p => p.Reference == id);
            if (payment == null) return (404, Error("NOT_FOUND", "Unknown payment request " + id));
            Advance(payment);
            return (200, ToJson(payment).ToJsonString());
        }

        private (int, string) ListPayments(HttpListenerRequest request)
        {
            var store = request.QueryString["store_id"];
            var status = request.QueryString["status"];
            var limit = int.TryParse(request.QueryString["limit"], out var l) ? l : 10;
            List<Payment> all;
            lock (payments) all = payments.Where(p => p.StoreId == store).ToList();
            all.ForEach(Advance);
            var found = all.Where(p => status == null || p.Status == status).Reverse().ToList();
            var list = new JsonArray(found.Take(limit).Select(p => (JsonNode)ToJson(p)).ToArray());
            return (200, new JsonObject
            {
                ["payment_requests"] = list,
                ["pagination"] = new JsonObject { ["limit"] = limit, ["offset"] = 0, ["total_count"] = found.Count }
            }.ToJsonString());
        }

        private (int, string) CancelPayment(string id, string body)
        {
            if ((string)JsonNode.Parse(body)["status"] != "CANCELLING") return (400, Error("INVALID_STATUS", "Only CANCELLING can be set"));
            Payment payment;
            lock (payments) payment = payments.LastOrDefault(p => p.Id == id);
            if (payment == null) return (404, Error("NOT_FOUND", "Unknown payment request " + id));
            Advance(payment);
            if (payment.Status != "NEW" && payment.Status != "IN_PROGRESS")
            {
                return (409, Error("CONFLICT", "The payment request is already " + payment.Status));
            }
            payment.CancelRequested = true;
            payment.Status = "CANCELLING";
            return (200, ToJson(payment).ToJsonString());
        }

        private (int, string) Refund(string body)
        {
            var json = JsonNode.Parse(body);
            var gatewayId = (string)json["gateway_payment_id"];
            var amount = (int)json["amount"];
            Payment payment;
            lock (payments) payment = payments.FirstOrDefault(p => p.GatewayPaymentId != null && p.GatewayPaymentId == gatewayId);
            if (payment == null) return (404, Error("NOT_FOUND", "No payment " + gatewayId));
            var n = Interlocked.Increment(ref counter);
            var refund = new JsonObject
            {
                ["id"] = "rf-" + n.ToString("D6"),
                ["gateway_payment_id"] = gatewayId,
                ["created_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                ["amount"] = new JsonObject { ["currency"] = payment.Currency, ["total_amount"] = amount }
            };
            lock (payment)
            {
                if (amount <= 0 || payment.Refunded + amount > payment.Amount)
                {
                    refund["status"] = "FAILED";
                    refund["status_reason"] = $"Only {payment.Amount - payment.Refunded} can be refunded";
                }
                else
                {
                    payment.Refunded += amount;
                    refund["status"] = "SUCCESSFUL";
                    refund["status_reason"] = "";
                }
            }
            return (201, refund.ToJsonString());
        }

        /// <summary>The terminal's side: the customer needs 900 ms, then the payment ends.</summary>
        private static void Advance(Payment payment)
        {
            lock (payment)
            {
                if (payment.Status != "NEW" && payment.Status != "IN_PROGRESS" && payment.Status != "CANCELLING") return;
                if (payment.CancelRequested)
                {
                    payment.Status = "CANCELLED";
                    payment.StatusReason = "Cancelled from the POS";
                }
                else if (DateTime.UtcNow - payment.Started < TimeSpan.FromMilliseconds(900))
                {
                    payment.Status = "IN_PROGRESS";
                }
                else if (payment.Amount % 100 == 51)
                {
                    payment.Status = "FAILED";
                    payment.StatusReason = "Insufficient funds";
                }
                else
                {
                    payment.Status = "SUCCESSFUL";
                    payment.GatewayPaymentId = "gp-" + payment.Id.Substring(3);
                }
            }
        }

        private static JsonObject ToJson(Payment p)
        {
            var json = new JsonObject
            {
                ["payment_request_id"] = p.Id,
                ["created_at"] = p.CreatedAt,
                ["store_id"] = p.StoreId,
                ["terminal_id"] = p.TerminalId,
                ["transaction_type"] = "SALE",
                ["merchant_reference"] = p.Reference,
                ["status"] = p.Status,
                ["status_reason"] = p.StatusReason,
                ["description"] = p.Status == "SUCCESSFUL" ? "Approved" : p.StatusReason ?? p.Status,
                ["requested_amount"] = new JsonObject { ["amount"] = p.Amount, ["currency"] = p.Currency, ["tip"] = p.Tip }
            };
            if (p.Status == "SUCCESSFUL")
            {
                var digits = Math.Abs(p.Id.Aggregate(17, (h, c) => h * 31 + c)) % 10000;
                json["gateway_payment_id"] = p.GatewayPaymentId;
                json["metadata"] = new JsonObject
                {
                    ["payment_method_details"] = new JsonObject
                    {
                        ["entry_mode"] = p.Amount > 50 ? "CHIP" : "CONTACTLESS",
                        ["verification_method"] = p.Amount > 50 ? "ONLINE_PIN" : "NONE",
                        ["authorisation_code"] = (digits * 37 % 1000000).ToString("D6"),
                        ["response_code"] = "00",
                        ["card"] = new JsonObject { ["brand"] = "VISA", ["bin"] = "492500", ["last4"] = digits.ToString("D4") }
                    }
                };
            }
            return json;
        }

        private static JsonObject Store(string id, string street) => new JsonObject
        {
            ["id"] = id,
            ["name"] = street,
            ["address"] = new JsonObject { ["city"] = "Oslo", ["country"] = "NO", ["street_address_line_1"] = street, ["zipcode"] = "0150" }
        };

        private static string Error(string code, string description) => new JsonObject { ["code"] = code, ["description"] = description }.ToJsonString();

        private static Dictionary<string, string> Form(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                if (i > 0) form[Uri.UnescapeDataString(pair.Substring(0, i))] = Uri.UnescapeDataString(pair.Substring(i + 1));
            }
            return form;
        }
    }
}

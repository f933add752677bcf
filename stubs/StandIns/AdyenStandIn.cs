// Stand-in for the Adyen payment platform as the Adyen plugins reach it through the Adyen library replacement
// (stubs/Adyen): the Terminal API (nexo JSON messages: payment, refund, reversal, abort, transaction status,
// diagnosis, totals, reconciliation, login, print, card acquisition, stored value, balance inquiry) and the Checkout
// and classic Payment routes (/payments, /payments/{psp}/captures, /payments/{psp}/amountUpdates, /cancelOrRefund).
// "adyen-cloud" listens over HTTP and needs an x-API-key header; "adyen-local" plays the terminal on the LAN over
// HTTPS with a self-signed certificate. Like the platform, it posts the outcome of a reversal, capture, amount update
// or cancel as a notification webhook to WebhookUrl (default: the service's /webhook/Adyen, or ADYEN_WEBHOOK_URL).
// Answers are computed from the request: an amount whose minor units end in 51 is refused, in 52 cancelled on the
// terminal; references to unknown payments are not found; reports need a login first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class AdyenCloudStandIn : AdyenStandIn
    {
        public override string Name => "adyen-cloud";
        public override int DefaultPort => 8029;
        protected override bool Secure => false;
    }

    public class AdyenLocalStandIn : AdyenStandIn
    {
        public override string Name => "adyen-local";
        public override int DefaultPort => 8443;
        protected override bool Secure => true;
    }

    public abstract class AdyenStandIn : IStandIn
    {
        public abstract string Name { get; }
        public abstract int DefaultPort { get; }
        protected abstract bool Secure { get; }

        /// <summary>Where notifications are posted.</summary>
        public string WebhookUrl { get; set; } = Environment.GetEnvironmentVariable("ADYEN_WEBHOOK_URL") ?? "http://127.0.0.1:5077/webhook/Adyen";

        private sealed class Entry
        {
            public string PoiTransactionId, Psp, SaleTransactionId, Currency, Kind;
            public decimal Amount;
            public bool Reversed, Captured;
            public string Category;
            public JsonObject Response;
        }

        private readonly List<Entry> journal = new List<Entry>();
        private readonly Dictionary<string, decimal> giftCards = new Dictionary<string, decimal>();
        private readonly object gate = new object();
        private int counter;
        private bool loggedIn;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var certificate = Secure ? CreateCertificate() : null;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using (cancellationToken.Register(() => listener.Stop()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    _ = Task.Run(() => ServeAsync(client, certificate));
                }
            }
        }

        #region HTTP

        private static X509Certificate2 CreateCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
            // The certificate is generated fresh on every start and signed by itself, with a
            // one-day backdated start so clock skew does not reject it, unlike a real terminal,
            // whose certificate chains to Adyen's own root; clients must therefore accept an
            // untrusted certificate to talk to adyen-local.
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        /// <summary>One request per connection: reads the request line, headers and body, answers and closes.</summary>
        private async Task ServeAsync(TcpClient client, X509Certificate2 certificate)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream, false);
                        await ssl.AuthenticateAsServerAsync(certificate);
                        stream = ssl;
                    }
                    var head = new StringBuilder();
                    var one = new byte[1];
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        if (await stream.ReadAsync(one, 0, 1) == 0) return;
                        head.Append((char)one[0]);
                    }
                    var lines = head.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
                    var requestLine = lines[0].Split(' ');
                    var headers = lines.Skip(1).Select(l => l.Split(':', 2)).Where(p => p.Length == 2)
                        .ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
                    var length = headers.TryGetValue("content-length", out var l) ? int.Parse(l) : 0;
                    var body = new byte[length];
                    var read = 0;
                    while (read < length)
                    {
                        var n = await stream.ReadAsync(body, read, length - read);
                        if (n == 0) break;
                        read += n;
                    }
                    var (status, answer, after) = Handle(requestLine[0], requestLine[1], headers, Encoding.UTF8.GetString(body, 0, read));
                    var bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
                    var response = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(response));
                    await stream.WriteAsync(bytes);
                    await stream.FlushAsync();
                    if (after != null)
                    {
                        _ = Task.Run(async () =>
                        {
                            // The notification is posted once, a short delay after the HTTP answer
                            // is written, so the caller sees its synchronous response first; a
                            // failed or refused post is only logged and never retried, unlike the
                            // platform, which keeps retrying notifications that are not
                            // acknowledged.
                            await Task.Delay(100);
                            await PostWebhookAsync(after);
                        });
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"{Name}: {e.Message}");
                }
            }
        }

        private async Task PostWebhookAsync(JsonObject item)
        {
            // The notification carries no HMAC signature in its additionalData, unlike the
            // platform when an HMAC key is configured, so a receiver that insists on verifying the
            // signature will reject these posts.
            var notification = new JsonObject
            {
                ["live"] = "false",
                ["notificationItems"] = new JsonArray(new JsonObject { ["NotificationRequestItem"] = item })
            };
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                await http.PostAsync(WebhookUrl, new StringContent(notification.ToJsonString(), Encoding.UTF8, "application/json"));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{Name}: webhook to {WebhookUrl} failed: {e.Message}");
            }
        }

        #endregion

        /// <summary>Answers one request: status, body, and the notification to post afterwards (or null).</summary>
        private (int, string, JsonObject) Handle(string method, string path, Dictionary<string, string> headers, string body)
        {
            if (method != "POST")
            {
                return (405, "{\"message\":\"POST only\"}", null);
            }
            // Only adyen-cloud checks the key, and only that the x-API-key header is present and
            // not blank; any value passes, whereas the platform answers 401 for a key it does not
            // know.
            if (!Secure && (!headers.TryGetValue("x-api-key", out var key) || string.IsNullOrWhiteSpace(key)))
            {
                return (401, "{\"status\":401,\"errorCode\":\"000\",\"message\":\"HTTP Status Response - Unauthorized\"}", null);
            }
            JsonObject request;
            try
            {
                request = JsonNode.Parse(body) as JsonObject;
            }
            catch (JsonException)
            {
                return (422, "{\"status\":422,\"message\":\"Malformed JSON\"}", null);
            }
            if (request == null)
            {
                return (422, "{\"status\":422,\"message\":\"Empty body\"}", null);
            }
            lock (gate)
            {
                // Any POST whose body holds SaleToPOIRequest is treated as a Terminal API message
                // whatever its path, while the Checkout and classic routes are matched on the last
                // path segments only, so a prefix such as /v71/payments or
                // /pal/servlet/Payment/payments reaches the same handler, unlike the platform,
                // where each API has its own fixed endpoint.
                if (request["SaleToPOIRequest"] is JsonObject nexo)
                {
                    return Nexo(nexo);
                }
                var segments = path.Split('?')[0].Trim('/').Split('/');
                if (segments.Length >= 1 && segments[^1] == "payments")
                {
                    return (200, CheckoutPayment(request).ToJsonString(), null);
                }
                if (segments.Length >= 3 && segments[^3] == "payments" && (segments[^1] == "captures" || segments[^1] == "amountUpdates"))
                {
                    return Modification(segments[^2], segments[^1], request);
                }
                if (segments[^1] == "cancelOrRefund")
                {
                    return CancelOrRefund(request);
                }
            }
            return (404, "{\"status\":404,\"message\":\"Not found\"}", null);
        }

        #region Terminal API

        private (int, string, JsonObject) Nexo(JsonObject nexo)
        {
            var header = nexo["MessageHeader"] as JsonObject;
            var category = (string)header?["MessageCategory"];
            var responseHeader = header == null ? new JsonObject() : (JsonObject)header.DeepClone();
            responseHeader["MessageType"] = "Response";
            // A POIID is only checked for being present; any non-empty value is accepted as a
            // known terminal, and all terminals share the one journal, gift card balances and
            // login flag of this instance, whereas the platform rejects terminals not registered
            // to the account.
            if (string.IsNullOrEmpty((string)header?["POIID"]))
            {
                return (200, Wrap(responseHeader, category + "Response", new JsonObject { ["Response"] = Failure("NotFound", "Terminal not found") }), null);
            }
            JsonObject notification = null;
            JsonObject payload;
            switch (category)
            {
                case "Payment":
                    payload = Payment((JsonObject)nexo["PaymentRequest"]);
                    break;
                case "Reversal":
                    (payload, notification) = Reversal((JsonObject)nexo["ReversalRequest"]);
                    break;
                case "Abort":
                    // The terminal drops what it was doing; an abort has no answer of its own.
                    return (200, string.Empty, null);
                case "TransactionStatus":
                    payload = TransactionStatus();
                    break;
                case "Diagnosis":
                    payload = new JsonObject
                    {
                        ["Response"] = Success(),
                        ["POIStatus"] = new JsonObject { ["GlobalStatus"] = "OK", ["CommunicationOKFlag"] = true },
                        ["HostStatus"] = new JsonArray(new JsonObject { ["AcquirerID"] = "AcquirerA", ["IsReachableFlag"] = true })
                    };
                    break;
                case "Login":
                    loggedIn = true;
                    payload = new JsonObject { ["Response"] = Success() };
                    break;
                case "GetTotals":
                case "Reconciliation":
                    payload = loggedIn
                        ? new JsonObject { ["Response"] = Success(), ["TransactionTotals"] = Totals() }
                        : new JsonObject { ["Response"] = Failure("LoggedOut", "Login required") };
                    if (loggedIn && category == "Reconciliation")
                    {
                        payload["ReconciliationType"] = "SaleReconciliation";
                        // A successful reconciliation empties the whole journal and clears the
                        // login, so afterwards transaction status answers NotFound and references
                        // to earlier payments can no longer be reversed, captured or cancelled.
                        journal.Clear();
                        loggedIn = false;
                    }
                    break;
                case "Print":
                    var lines = nexo["PrintRequest"]?["PrintOutput"]?["OutputContent"]?["OutputText"] as JsonArray;
                    var barcode = nexo["PrintRequest"]?["PrintOutput"]?["OutputContent"]?["OutputBarcode"];
                    payload = (lines?.Count > 0 || barcode != null)
                        ? new JsonObject { ["Response"] = Success(), ["DocumentQualifier"] = "Document" }
                        : new JsonObject { ["Response"] = Failure("MessageFormat", "Nothing to print") };
                    break;
                case "CardAcquisition":
                    payload = CardAcquisition((JsonObject)nexo["CardAcquisitionRequest"]);
                    break;
                case "StoredValue":
                    payload = StoredValue((JsonObject)nexo["StoredValueRequest"]);
                    break;
                case "BalanceInquiry":
                    var id = (string)nexo["BalanceInquiryRequest"]?["PaymentAccountReq"]?["PaymentInstrumentData"]?["StoredValueAccountID"]?["StoredValueID"] ?? "card";
                    payload = new JsonObject
                    {
                        ["Response"] = Success(),
                        ["PaymentAccountStatus"] = new JsonObject { ["CurrentBalance"] = giftCards.TryGetValue(id, out var balance) ? balance : 0m, ["Currency"] = "EUR" }
                    };
                    break;
                default:
                    payload = new JsonObject { ["Response"] = Failure("MessageFormat", "Unknown category " + category) };
                    break;
            }
            return (200, Wrap(responseHeader, category + "Response", payload), notification);
        }

        private static string Wrap(JsonObject header, string name, JsonObject payload)
            => new JsonObject { ["SaleToPOIResponse"] = new JsonObject { ["MessageHeader"] = header, [name] = payload } }.ToJsonString();

        private static JsonObject Success() => new JsonObject { ["Result"] = "Success" };

        private static JsonObject Failure(string condition, string message) => new JsonObject
        {
            ["Result"] = "Failure",
            ["ErrorCondition"] = condition,
            ["AdditionalResponse"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JsonObject { ["message"] = message, ["refusalReason"] = message }.ToJsonString()))
        };

        private static long Minor(decimal amount) => (long)Math.Round(amount * 100m);

        private string NewPoiTransactionId(out string psp)
        {
            counter++;
            psp = (8815000000000000L + counter * 7919L + DateTime.UtcNow.Second).ToString(CultureInfo.InvariantCulture);
            return "T" + counter.ToString("D6") + "." + psp;
        }

        private static JsonObject Receipt(string qualifier, string title, IEnumerable<(string name, string value, string key)> lines)
        {
            var texts = new JsonArray();
            texts.Add(new JsonObject { ["Text"] = $"key={(qualifier == "CashierReceipt" ? "merchantTitle" : "cardholderHeader")}&name={Uri.EscapeDataString(title)}", ["CharacterStyle"] = "Bold" });
            foreach (var (name, value, key) in lines)
            {
                texts.Add(new JsonObject { ["Text"] = $"key={key}&name={Uri.EscapeDataString(name)}&value={Uri.EscapeDataString(value)}" });
            }
            return new JsonObject
            {
                ["DocumentQualifier"] = qualifier,
                ["OutputContent"] = new JsonObject { ["OutputFormat"] = "Text", ["OutputText"] = texts }
            };
        }

        private static JsonArray Receipts(string kind, decimal amount, string currency, string poiTransactionId, string approval)
        {
            var lines = new[]
            {
                ("Transaction", kind, "txType"),
                ("Amount", amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency, "totalAmount"),
                ("Reference", poiTransactionId, "txRef"),
                ("Approval", approval ?? "-", "authCode"),
            };
            return new JsonArray(Receipt("CashierReceipt", "MERCHANT COPY", lines), Receipt("CustomerReceipt", "CARDHOLDER COPY", lines));
        }

        private JsonObject Payment(JsonObject request)
        {
            var amounts = request?["PaymentTransaction"]?["AmountsReq"];
            var amount = (decimal?)amounts?["RequestedAmount"] ?? 0m;
            var currency = (string)amounts?["Currency"] ?? "EUR";
            var saleData = (JsonObject)request?["SaleData"]?.DeepClone() ?? new JsonObject();
            var paymentType = (string)request?["PaymentData"]?["PaymentType"] ?? "Normal";
            var giftCard = request?["PaymentData"]?["PaymentInstrumentData"]?["StoredValueAccountID"];
            var preAuth = (string)request?["SaleData"]?["SaleToAcquirerData"]?["AuthorisationType"] == "PreAuth";
            var poiTransactionId = NewPoiTransactionId(out var psp);
            var poiData = new JsonObject { ["POITransactionID"] = new JsonObject { ["TransactionID"] = poiTransactionId, ["TimeStamp"] = DateTime.UtcNow.ToString("o") } };

            var cents = Minor(amount) % 100;
            if (cents == 51 || cents == 52)
            {
                return new JsonObject
                {
                    ["Response"] = cents == 51 ? Failure("Refusal", "Refused") : Failure("Cancel", "Cancelled by shopper"),
                    ["SaleData"] = saleData,
                    ["POIData"] = poiData,
                    ["PaymentResult"] = new JsonObject { ["PaymentType"] = paymentType }
                };
            }
            if (giftCard != null)
            {
                var id = (string)giftCard["StoredValueID"] ?? "card";
                giftCards.TryGetValue(id, out var balance);
                balance += paymentType == "Refund" ? amount : -amount;
                if (balance < 0)
                {
                    return new JsonObject { ["Response"] = Failure("PaymentRestriction", "Insufficient balance"), ["SaleData"] = saleData, ["POIData"] = poiData, ["PaymentResult"] = new JsonObject { ["PaymentType"] = paymentType } };
                }
                giftCards[id] = balance;
            }

            var approval = (Math.Abs((poiTransactionId + amount).GetHashCode()) % 1000000).ToString("D6");
            var additional = new JsonObject { ["paymentMethod"] = giftCard != null ? "givex" : "mc", ["fundingSource"] = "CREDIT", ["authCode"] = approval };
            var shopper = (string)request?["SaleData"]?["SaleToAcquirerData"]?["ShopperReference"];
            if ((string)request?["SaleData"]?["TokenRequestedType"] == "Customer" && !string.IsNullOrEmpty(shopper))
            {
                additional["tokenization.shopperReference"] = shopper;
                additional["tokenization.storedPaymentMethodId"] = "SPM" + psp;
            }
            var response = new JsonObject
            {
                ["Response"] = new JsonObject
                {
                    ["Result"] = "Success",
                    ["AdditionalResponse"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JsonObject { ["additionalData"] = additional }.ToJsonString()))
                },
                ["SaleData"] = saleData,
                ["POIData"] = poiData,
                ["PaymentResult"] = new JsonObject
                {
                    ["PaymentType"] = paymentType,
                    ["OnlineFlag"] = true,
                    ["PaymentInstrumentData"] = new JsonObject
                    {
                        ["PaymentInstrumentType"] = giftCard != null ? "StoredValue" : "Card",
                        ["CardData"] = new JsonObject
                        {
                            ["EntryMode"] = new JsonArray("Contactless"),
                            ["MaskedPAN"] = "541333 **** 9999",
                            ["PaymentBrand"] = giftCard != null ? "givex" : "mc",
                            ["SensitiveCardData"] = new JsonObject { ["ExpiryDate"] = "0330" }
                        }
                    },
                    ["AmountsResp"] = new JsonObject
                    {
                        ["AuthorizedAmount"] = amount,
                        ["Currency"] = currency,
                        ["TipAmount"] = (decimal?)amounts?["TipAmount"],
                        ["CashBackAmount"] = (decimal?)amounts?["CashBackAmount"]
                    },
                    ["PaymentAcquirerData"] = new JsonObject { ["ApprovalCode"] = approval }
                },
                ["PaymentReceipt"] = Receipts(paymentType == "Refund" ? "REFUND" : preAuth ? "PRE-AUTH" : "SALE", amount, currency, poiTransactionId, approval)
            };
            // Minor units 55: the additional response comes in the terminal's plain form (key=value&...), not as base64 JSON.
            if (cents == 55)
            {
                response["Response"]["AdditionalResponse"] = string.Join("&", additional.Select(p => p.Key + "=" + Uri.EscapeDataString((string)p.Value)));
            }
            // Minor units 56: the card data was read by scanning a code, so the entry mode is Scanned.
            if (cents == 56)
            {
                response["PaymentResult"]["PaymentInstrumentData"]["CardData"]["EntryMode"] = new JsonArray("Scanned");
            }
            journal.Add(new Entry
            {
                PoiTransactionId = poiTransactionId, Psp = psp, Amount = amount, Currency = currency,
                SaleTransactionId = (string)saleData["SaleTransactionID"]?["TransactionID"],
                Kind = paymentType == "Refund" ? "Refund" : preAuth ? "PreAuth" : "Sale",
                Category = "Payment", Response = response
            });
            return response;
        }

        private (JsonObject, JsonObject) Reversal(JsonObject request)
        {
            var originalId = (string)request?["OriginalPOITransaction"]?["POITransactionID"]?["TransactionID"];
            var original = journal.FirstOrDefault(p => p.PoiTransactionId == originalId);
            var saleData = (JsonObject)request?["SaleData"]?.DeepClone() ?? new JsonObject();
            if (original == null || original.Reversed)
            {
                return (new JsonObject
                {
                    ["Response"] = original == null ? Failure("NotFound", "Original transaction not found") : Failure("NotAllowed", "Already reversed"),
                    ["POIData"] = new JsonObject { ["POITransactionID"] = new JsonObject { ["TransactionID"] = originalId ?? string.Empty, ["TimeStamp"] = DateTime.UtcNow.ToString("o") } }
                }, null);
            }
            var amount = (decimal?)request["ReversedAmount"] ?? original.Amount;
            var poiTransactionId = NewPoiTransactionId(out var psp);
            original.Reversed = amount >= original.Amount;
            var response = new JsonObject
            {
                ["Response"] = Success(),
                ["POIData"] = new JsonObject { ["POITransactionID"] = new JsonObject { ["TransactionID"] = poiTransactionId, ["TimeStamp"] = DateTime.UtcNow.ToString("o") } },
                ["PaymentReceipt"] = Receipts("REVERSAL", amount, original.Currency, poiTransactionId, null)
            };
            journal.Add(new Entry { PoiTransactionId = poiTransactionId, Psp = psp, Amount = amount, Currency = original.Currency, Kind = "Reversal", Category = "Reversal", Response = response, SaleTransactionId = (string)saleData["SaleTransactionID"]?["TransactionID"] });
            var notification = new JsonObject
            {
                ["eventCode"] = "CANCEL_OR_REFUND",
                ["merchantReference"] = (string)saleData["SaleTransactionID"]?["TransactionID"],
                ["pspReference"] = psp,
                ["originalReference"] = original.Psp,
                ["success"] = amount <= original.Amount ? "true" : "false",
                ["reason"] = amount <= original.Amount ? string.Empty : "Amount exceeds the original",
                ["amount"] = new JsonObject { ["currency"] = original.Currency, ["value"] = Minor(amount) }
            };
            return (response, notification);
        }

        private JsonObject TransactionStatus()
        {
            var last = journal.LastOrDefault(p => p.Category == "Payment" || p.Category == "Reversal");
            if (last == null)
            {
                return new JsonObject { ["Response"] = Failure("NotFound", "No transaction") };
            }
            return new JsonObject
            {
                ["Response"] = Success(),
                ["RepeatedMessageResponse"] = new JsonObject
                {
                    ["MessageHeader"] = new JsonObject { ["MessageClass"] = "Service", ["MessageCategory"] = last.Category, ["MessageType"] = "Response" },
                    ["RepeatedResponseMessageBody"] = new JsonObject { [last.Category + "Response"] = last.Response.DeepClone() }
                }
            };
        }

        private JsonArray Totals()
        {
            var totals = new JsonArray();
            foreach (var group in journal.Where(p => p.Category == "Payment" || p.Category == "Reversal").GroupBy(p => p.Currency))
            {
                var paymentTotals = new JsonArray();
                foreach (var kind in group.GroupBy(p => p.Kind == "Sale" || p.Kind == "PreAuth" ? "Debit" : p.Kind == "Refund" ? "Credit" : "ReverseDebit"))
                {
                    paymentTotals.Add(new JsonObject { ["TransactionType"] = kind.Key, ["TransactionCount"] = kind.Count(), ["TransactionAmount"] = kind.Sum(p => p.Amount) });
                }
                totals.Add(new JsonObject { ["PaymentInstrumentType"] = "Card", ["CardBrand"] = "mc", ["PaymentCurrency"] = group.Key, ["PaymentTotals"] = paymentTotals });
            }
            return totals;
        }

        private JsonObject CardAcquisition(JsonObject request)
        {
            var poiTransactionId = NewPoiTransactionId(out var psp);
            var shopper = (string)request?["SaleData"]?["SaleToAcquirerData"]?["ShopperReference"];
            return new JsonObject
            {
                ["Response"] = new JsonObject
                {
                    ["Result"] = "Success",
                    ["AdditionalResponse"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JsonObject
                    {
                        ["additionalData"] = new JsonObject { ["paymentMethod"] = "mc", ["tokenization.shopperReference"] = shopper ?? string.Empty, ["tokenization.storedPaymentMethodId"] = "SPM" + psp }
                    }.ToJsonString()))
                },
                ["SaleData"] = request?["SaleData"]?.DeepClone(),
                ["POIData"] = new JsonObject { ["POITransactionID"] = new JsonObject { ["TransactionID"] = poiTransactionId, ["TimeStamp"] = DateTime.UtcNow.ToString("o") } },
                ["PaymentInstrumentData"] = new JsonObject
                {
                    ["PaymentInstrumentType"] = "Card",
                    ["CardData"] = new JsonObject
                    {
                        ["MaskedPAN"] = "541333 **** 9999",
                        ["PaymentBrand"] = "mc",
                        ["SensitiveCardData"] = new JsonObject { ["ExpiryDate"] = "0330" },
                        ["PaymentToken"] = new JsonObject { ["TokenValue"] = "SPM" + psp }
                    }
                }
            };
        }

        private JsonObject StoredValue(JsonObject request)
        {
            var results = new JsonArray();
            foreach (var data in (request?["StoredValueData"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var id = (string)data["StoredValueAccountID"]?["StoredValueID"] ?? "card";
                var amount = (decimal?)data["ItemAmount"] ?? 0m;
                var type = (string)data["StoredValueTransactionType"];
                giftCards.TryGetValue(id, out var balance);
                balance = type == "Activate" || type == "Load" ? balance + amount : type == "Unload" ? balance - amount : balance;
                if (balance < 0)
                {
                    return new JsonObject { ["Response"] = Failure("PaymentRestriction", "Insufficient balance") };
                }
                giftCards[id] = balance;
                results.Add(new JsonObject
                {
                    ["StoredValueTransactionType"] = type,
                    ["ItemAmount"] = amount,
                    ["Currency"] = (string)data["Currency"] ?? "EUR",
                    ["StoredValueAccountStatus"] = new JsonObject { ["CurrentBalance"] = balance }
                });
            }
            return new JsonObject { ["Response"] = Success(), ["SaleData"] = request?["SaleData"]?.DeepClone(), ["StoredValueResult"] = results };
        }

        #endregion

        #region Checkout and classic Payment

        private JsonObject CheckoutPayment(JsonObject request)
        {
            var value = (long?)request["amount"]?["value"] ?? 0;
            var currency = (string)request["amount"]?["currency"] ?? "EUR";
            var stored = (string)request["paymentMethod"]?["storedPaymentMethodId"];
            var poiTransactionId = NewPoiTransactionId(out var psp);
            // Checkout payments are authorised only with a storedPaymentMethodId: any request
            // without one is refused with the reason "Unknown stored payment method", whereas the
            // platform also accepts other payment method details; refused payments are not
            // journalled, so later captures or cancels of their pspReference get the 422 answer.
            var refused = value % 100 == 51 || string.IsNullOrEmpty(stored);
            var approval = (Math.Abs(psp.GetHashCode()) % 1000000).ToString("D6");
            if (!refused)
            {
                journal.Add(new Entry { PoiTransactionId = poiTransactionId, Psp = psp, Amount = value / 100m, Currency = currency, Kind = "Sale", Category = "Checkout", SaleTransactionId = (string)request["reference"] });
            }
            return new JsonObject
            {
                ["pspReference"] = psp,
                ["merchantReference"] = (string)request["reference"],
                ["resultCode"] = refused ? "Refused" : "Authorised",
                ["refusalReason"] = refused ? (string.IsNullOrEmpty(stored) ? "Unknown stored payment method" : "Refused") : null,
                ["amount"] = new JsonObject { ["currency"] = currency, ["value"] = value },
                ["paymentMethod"] = new JsonObject { ["brand"] = "mc", ["type"] = "scheme" },
                ["additionalData"] = new JsonObject
                {
                    ["authCode"] = refused ? string.Empty : approval,
                    ["refusalReasonRaw"] = refused ? "Refused" : string.Empty,
                    ["tokenization.shopperReference"] = (string)request["shopperReference"] ?? string.Empty,
                    ["tokenization.storedPaymentMethodId"] = stored ?? string.Empty
                }
            };
        }

        private Entry FindByPsp(string psp) => journal.FirstOrDefault(p => p.Psp == psp);

        private (int, string, JsonObject) Modification(string psp, string kind, JsonObject request)
        {
            var original = FindByPsp(psp);
            if (original == null)
            {
                return (422, "{\"status\":422,\"errorCode\":\"167\",\"message\":\"Original pspReference required for this operation\",\"errorType\":\"validation\"}", null);
            }
            var value = (long?)request["amount"]?["value"] ?? 0;
            NewPoiTransactionId(out var modificationPsp);
            // An amount update always succeeds and simply replaces the journalled amount, even
            // after a capture or reversal; a capture succeeds once, only when its amount does not
            // exceed the original, but the 201 answer reports received either way and the outcome
            // arrives only in the notification.
            var success = kind == "amountUpdates" || (!original.Captured && !original.Reversed && value <= Minor(original.Amount));
            if (kind == "captures" && success)
            {
                original.Captured = true;
            }
            if (kind == "amountUpdates")
            {
                original.Amount = value / 100m;
            }
            var answer = new JsonObject
            {
                ["merchantAccount"] = (string)request["merchantAccount"],
                ["paymentPspReference"] = psp,
                ["pspReference"] = modificationPsp,
                ["reference"] = (string)request["reference"],
                ["status"] = "received",
                ["amount"] = request["amount"]?.DeepClone()
            };
            var notification = new JsonObject
            {
                ["eventCode"] = kind == "captures" ? "CAPTURE" : "AUTHORISATION_ADJUSTMENT",
                ["merchantReference"] = (string)request["reference"],
                ["pspReference"] = modificationPsp,
                ["originalReference"] = psp,
                ["success"] = success ? "true" : "false",
                ["reason"] = success ? string.Empty : "Capture not allowed",
                ["amount"] = request["amount"]?.DeepClone()
            };
            return (201, answer.ToJsonString(), notification);
        }

        private (int, string, JsonObject) CancelOrRefund(JsonObject request)
        {
            var psp = (string)request["originalReference"];
            var original = FindByPsp(psp);
            if (original == null)
            {
                return (422, "{\"status\":422,\"errorCode\":\"167\",\"message\":\"Original pspReference required for this operation\",\"errorType\":\"validation\"}", null);
            }
            NewPoiTransactionId(out var modificationPsp);
            var success = !original.Reversed;
            original.Reversed = true;
            var answer = new JsonObject { ["pspReference"] = modificationPsp, ["response"] = "[cancelOrRefund-received]" };
            var notification = new JsonObject
            {
                ["eventCode"] = "CANCEL_OR_REFUND",
                ["merchantReference"] = (string)request["reference"],
                ["pspReference"] = modificationPsp,
                ["originalReference"] = psp,
                ["success"] = success ? "true" : "false",
                ["reason"] = success ? string.Empty : "Already cancelled",
                ["amount"] = new JsonObject { ["currency"] = original.Currency, ["value"] = Minor(original.Amount) }
            };
            return (200, answer.ToJsonString(), notification);
        }

        #endregion
    }
}

// Stand-in for the Blikk payment API (part 018) over HTTP on 127.0.0.1: POST {base}/v2/payments creates a payment
// that the payer pays by scanning its QR code, GET {base}/v2/payments/{id} reports its status, POST
// {base}/payments/{id}/cancel cancels it. Every call needs an Api-Key header, a new payment also a Pos-Id. The payer
// is played from the amount: the payment is DRAFT for 300 ms, then PENDING, and from 600 ms on SUCCESS — or
// REJECTED when the amount's last two digits are 51, or still PENDING (the payer never confirms) when they are 52 —
// until a cancel makes it CANCELLED with the cancel message.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>
    /// Handle reads the body and the Api-Key and Pos-Id headers and passes them to Answer, which
    /// matches routes by the last path segments, so any base path in front works, and returns a
    /// status code with JSON text. Payments live in a concurrent dictionary under ids drawn from an
    /// interlocked counter. Their status is never stored: Status recomputes it from the time since
    /// creation on each read, so a payment advances without further calls. A JSON body that arrives
    /// as a JSON string holding the object is parsed a second time, and errors come back as an
    /// Error object with a Message.
    /// </summary>
    public class BlikkStandIn : IStandIn
    {
        public string Name => "blikk";
        public int DefaultPort => 8018;

        private sealed class Payment
        {
            public string Id, Currency, Source, SourceReferenceId, CancelMessage;
            public int Amount;
            public DateTime Created;
            public bool Cancelled;
        }

        private readonly ConcurrentDictionary<string, Payment> payments = new ConcurrentDictionary<string, Payment>();
        private int counter;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Handle(context), cancellationToken);

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var (status, answer) = Answer(request.HttpMethod, request.Url.AbsolutePath, request.Headers["Api-Key"], request.Headers["Pos-Id"], body);
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Error(string message) => new JsonObject { ["Error"] = new JsonObject { ["Message"] = message } }.ToJsonString();

        private (int, string) Answer(string method, string path, string apiKey, string posId, string body)
        {
            if (string.IsNullOrEmpty(apiKey))
            {
                return (401, Error("Missing Api-Key"));
            }
            var segments = path.Trim('/').Split('/');
            // POST …/v2/payments
            if (method == "POST" && segments.Length >= 2 && segments[^2] == "v2" && segments[^1] == "payments")
            {
                if (string.IsNullOrEmpty(posId))
                {
                    return (400, Error("Missing Pos-Id"));
                }
                var json = JsonNode.Parse(body);
                // The plugin sends its JSON body as a JSON string.
                if (json is JsonValue text && text.TryGetValue<string>(out var inner))
                {
                    json = JsonNode.Parse(inner);
                }
                var amount = (int?)json?["Amount"] ?? 0;
                if (amount <= 0)
                {
                    return (400, Error("Amount must be positive"));
                }
                var payment = new Payment
                {
                    Id = "pay_" + Interlocked.Increment(ref counter).ToString("D6"),
                    Amount = amount,
                    Currency = (string)json["Currency"] ?? "ISK",
                    Source = (string)json["Source"],
                    SourceReferenceId = (string)json["SourceReferenceId"],
                    Created = DateTime.UtcNow
                };
                payments[payment.Id] = payment;
                return (200, new JsonObject { ["Data"] = new JsonObject { ["Id"] = payment.Id, ["Status"] = "DRAFT" } }.ToJsonString());
            }
            // GET …/v2/payments/{id}
            if (method == "GET" && segments.Length >= 3 && segments[^3] == "v2" && segments[^2] == "payments")
            {
                if (!payments.TryGetValue(segments[^1], out var payment))
                {
                    return (404, Error("Payment not found"));
                }
                return (200, new JsonObject { ["Data"] = Describe(payment) }.ToJsonString());
            }
            // POST …/payments/{id}/cancel
            if (method == "POST" && segments.Length >= 3 && segments[^3] == "payments" && segments[^1] == "cancel")
            {
                if (!payments.TryGetValue(segments[^2], out var payment))
                {
                    return (404, Error("Payment not found"));
                }
                var status = Status(payment);
                if (status == "SUCCESS")
                {
                    return (409, Error("Payment already completed"));
                }
                var json = JsonNode.Parse(string.IsNullOrEmpty(body) ? "{}" : body);
                if (json is JsonValue text && text.TryGetValue<string>(out var inner))
                {
                    json = JsonNode.Parse(inner);
                }
                payment.CancelMessage = (string)json?["CancelMessage"];
                payment.Cancelled = true;
                return (200, new JsonObject { ["Data"] = Describe(payment) }.ToJsonString());
            }
            return (404, Error("No such route"));
        }

        private static string Status(Payment payment)
        {
            if (payment.Cancelled)
            {
                return "CANCELLED";
            }
            var elapsed = DateTime.UtcNow - payment.Created;
            if (elapsed < TimeSpan.FromMilliseconds(300))
            {
                return "DRAFT";
            }
            if (elapsed < TimeSpan.FromMilliseconds(600) || payment.Amount % 100 == 52)
            {
                return "PENDING";
            }
            return payment.Amount % 100 == 51 ? "REJECTED" : "SUCCESS";
        }

        private static JsonObject Describe(Payment payment) => new JsonObject
        {
            ["Id"] = payment.Id,
            ["Status"] = Status(payment),
            ["Amount"] = payment.Amount.ToString(),
            ["Currency"] = payment.Currency,
            ["Items"] = new JsonArray(),
            ["Source"] = payment.Source,
            ["SourceReferenceId"] = payment.SourceReferenceId,
            ["CreatedAt"] = new DateTimeOffset(payment.Created).ToUnixTimeSeconds(),
            ["CancelMessage"] = payment.CancelMessage
        };
    }
}

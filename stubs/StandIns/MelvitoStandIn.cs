// Stand-in for the local terminal agent that part 060 (MELVITO) drives over HTTP on 127.0.0.1, under the base path
// /v1: GET /v1/ping (pairing and flow state), POST /v1/purchase|moto|refund|settlement|settlement_enquiry with a JSON
// body (amounts in cents), and GET /v1/<service>?posRefId=… to read a transaction back. Every reply carries
// {"Response":{…}}; a request the agent refuses (missing POS-Name header, no posRefId, a repeated posRefId, an amount
// of zero, an unknown transaction) gets a 4xx status with success false and a host code and text. A purchase is
// declined (406) when the amount's last two digits are 51, cancelled on the terminal (511) when they are 11, else
// approved (000); a refund is approved. Settlement enquiry prints the totals since the last settlement; settlement
// prints them and starts a new period.
using System;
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
    public class MelvitoStandIn : IStandIn
    {
        public string Name => "melvito";
        public int DefaultPort => 8282;

        private readonly object gate = new object();
        private readonly Dictionary<string, JsonObject> journal = new Dictionary<string, JsonObject>();
        private readonly List<JsonObject> period = new List<JsonObject>();
        private int stan;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Answer(context), cancellationToken);

        private void Answer(HttpListenerContext context)
        {
            int status;
            JsonNode reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                (status, reply) = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.QueryString["posRefId"],
                    context.Request.Headers["POS-Name"], body);
            }
            catch (Exception e)
            {
                (status, reply) = Refuse(400, "400", "Bad request: " + e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, JsonNode) Handle(string method, string path, string queryPosRef, string posName, string body)
        {
            if (!path.StartsWith("/v1/"))
            {
                return Refuse(404, "404", "No such path " + path);
            }
            var service = path.Substring(4).Trim('/');
            if (method == "GET" && service == "ping")
            {
                return (200, new JsonObject { ["version"] = "1.0", ["status"] = "PairedConnected", ["flow"] = "Idle", ["pong"] = DateTime.UtcNow.ToString("o") });
            }
            if (string.IsNullOrEmpty(posName))
            {
                return Refuse(401, "401", "POS-Name header missing");
            }
            if (method == "GET")
            {
                lock (gate)
                {
                    return journal.TryGetValue(service + "/" + queryPosRef, out var found)
                        ? (200, new JsonObject { ["Response"] = found.DeepClone() })
                        : Refuse(404, "404", "Transaction not found");
                }
            }
            var request = JsonNode.Parse(body)?.AsObject() ?? new JsonObject();
            var posRef = (string)request["posRefId"];
            if (string.IsNullOrEmpty(posRef))
            {
                return Refuse(400, "400", "posRefId missing");
            }
            switch (service)
            {
                case "purchase":
                case "moto":
                case "refund":
                    return Transaction(service, posRef, request);
                case "settlement":
                case "settlement_enquiry":
                    return Settlement(service == "settlement", posRef);
                default:
                    return Refuse(404, "404", "Unknown service " + service);
            }
        }

        private (int, JsonNode) Transaction(string service, string posRef, JsonObject request)
        {
            var refund = service == "refund";
            var amount = (int?)request[refund ? "refundAmount" : "purchaseAmount"] ?? 0;
            var surcharge = (int?)request["surchargeAmount"] ?? 0;
            if (amount <= 0)
            {
                return Refuse(400, "400", "Amount must be above zero");
            }
            lock (gate)
            {
                if (journal.ContainsKey(service + "/" + posRef))
                {
                    return Refuse(409, "409", "posRefId already used");
                }
                var code = refund ? "000" : amount % 100 == 51 ? "406" : amount % 100 == 11 ? "511" : "000";
                var text = code == "000" ? "APPROVED" : code == "406" ? "DECLINED" : "CANCELLED";
                var type = service == "moto" ? "MOTO" : refund ? "REFUND" : "PURCHASE";
                var entry = service == "moto" ? "MANUAL_MAIL" : amount <= 5000 ? "EMV_CTLS" : "EMV_INSERT";
                stan++;
                var receipt = string.Join("\n", "TERMINAL AGENT", type, "VISA ****0119", $"AMOUNT AUD {(amount + surcharge) / 100m:0.00}", text, $"STAN {stan:D6}");
                var response = new JsonObject
                {
                    ["pos_ref_Id"] = posRef,
                    ["success"] = code == "000",
                    ["host_response_code"] = code,
                    ["host_response_text"] = text,
                    ["transaction_type"] = type,
                    ["purchase_amount"] = refund ? 0 : amount,
                    ["refund_amount"] = refund ? amount : 0,
                    ["surcharge_amount"] = surcharge,
                    ["tip_amount"] = (int?)request["tipAmount"] ?? 0,
                    ["currency"] = "AUD",
                    ["masked_pan"] = "XXXXXXXXXXXX0119",
                    ["scheme_name"] = "VISA",
                    ["account_type"] = "CREDIT",
                    ["card_entry"] = entry,
                    ["stan"] = stan.ToString("D6"),
                    ["auth_code"] = code == "000" ? (stan * 7919 % 1000000).ToString("D6") : "",
                    ["merchant_receipt"] = "MERCHANT COPY\n" + receipt,
                    ["customer_receipt"] = "CUSTOMER COPY\n" + receipt,
                    ["userOverride"] = false
                };
                journal[service + "/" + posRef] = response;
                if (code == "000")
                {
                    period.Add(response);
                }
                return (200, new JsonObject { ["Response"] = response.DeepClone() });
            }
        }

        private (int, JsonNode) Settlement(bool close, string posRef)
        {
            lock (gate)
            {
                var purchases = period.Where(t => (string)t["transaction_type"] != "REFUND").ToList();
                var refunds = period.Where(t => (string)t["transaction_type"] == "REFUND").ToList();
                var purchaseTotal = purchases.Sum(t => (int)t["purchase_amount"]);
                var refundTotal = refunds.Sum(t => (int)t["refund_amount"]);
                var receipt = string.Join("\n", close ? "SETTLEMENT" : "SETTLEMENT ENQUIRY",
                    $"PURCHASES {purchases.Count} {purchaseTotal / 100m:0.00}", $"REFUNDS {refunds.Count} {refundTotal / 100m:0.00}",
                    $"TOTAL {period.Count} {(purchaseTotal - refundTotal) / 100m:0.00}");
                if (close)
                {
                    period.Clear();
                }
                return (200, new JsonObject
                {
                    ["Response"] = new JsonObject
                    {
                        ["pos_ref_Id"] = posRef,
                        ["success"] = true,
                        ["host_response_code"] = "000",
                        ["accumulated_total_count"] = (purchases.Count + refunds.Count).ToString(),
                        ["accumulated_total_value"] = (purchaseTotal - refundTotal).ToString(),
                        ["merchant_receipt"] = receipt
                    }
                });
            }
        }

        private static (int, JsonNode) Refuse(int status, string code, string text) =>
            (status, new JsonObject { ["Response"] = new JsonObject { ["success"] = false, ["host_response_code"] = code, ["host_response_text"] = text, ["error_detail"] = text } });
    }
}

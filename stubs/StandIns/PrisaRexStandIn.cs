// Stand-in for the PrisaRex cloud-POS gateway (part 037): one JSON entry point over HTTP on 127.0.0.1,
// POST with {app_id, merchant_no, method, sign_type "RSA2", sign, timestamp, ...}. A request without a
// signature, app id or merchant is refused (code "40001"). Methods:
//   wisehub.cloud.pay.order   trans_type 1 sale, 3 refund of orig_merchant_order_no (up to what is left of
//                             it), 2 void of it (api_version 2.0); answers {trans_no, message_id,
//                             terminal_online_status} and runs the order on the "terminal" for 150 ms:
//                             until then its status is 0 (paying), then 2 (success), or 1 (failed) for a
//                             sale whose amount's last two digits are 51.
//   order.query / order.refund.query   the order by trans_no or merchant_order_no.
//   reconcile.trans.summarize  count and sum of the successful orders by type and pay method.
// Every reply is HTTP 200 {code, msg, data (a JSON string), psn, sign}; code "0" is success.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class PrisaRexStandIn : IStandIn
    {
        public string Name => "prisarex";
        public int DefaultPort => 8037;

        private sealed class Order
        {
            public string TransNo, MerchantOrderNo, OrigMerchantOrderNo, Currency, TerminalSn, StoreNo;
            public int TransType;
            public decimal Amount, Refunded;
            public bool Voided;
            public DateTime Created;
        }

        private readonly List<Order> orders = new List<Order>();
        private int counter;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Handle(context), cancellationToken);

        private void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            JsonObject reply;
            try
            {
                var request = JsonNode.Parse(body) as JsonObject;
                lock (orders)
                {
                    reply = Answer(request);
                }
            }
            catch (Exception e)
            {
                reply = Envelope("40000", "Bad request: " + e.Message, null);
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Text(JsonObject o, string key) => o[key]?.ToString();

        private JsonObject Answer(JsonObject request)
        {
            // Only the presence of sign and a sign_type of RSA2 are checked. The signature itself
            // is never verified against the request, as a gateway using RSA2 signing would do.
            if (request == null || string.IsNullOrEmpty(Text(request, "sign")) || Text(request, "sign_type") != "RSA2"
                || string.IsNullOrEmpty(Text(request, "app_id")) || string.IsNullOrEmpty(Text(request, "merchant_no")))
            {
                return Envelope("40001", "Missing signature, app id or merchant", null);
            }
            switch (Text(request, "method"))
            {
                case "wisehub.cloud.pay.order":
                    return PayOrder(request);
                case "order.query":
                case "order.refund.query":
                    return Query(request);
                case "reconcile.trans.summarize":
                    return Summarize(request);
                default:
                    return Envelope("40003", "Unknown method " + Text(request, "method"), null);
            }
        }

        private JsonObject PayOrder(JsonObject request)
        {
            var transType = int.Parse(Text(request, "trans_type") ?? "0", CultureInfo.InvariantCulture);
            var merchantOrderNo = Text(request, "merchant_order_no");
            var amount = decimal.Parse(Text(request, "order_amount") ?? "0", CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(merchantOrderNo) || orders.Any(o => o.MerchantOrderNo == merchantOrderNo))
            {
                return Envelope("40004", "Missing or duplicate merchant_order_no", null);
            }
            if (transType == 1 && amount <= 0)
            {
                return Envelope("40005", "Invalid order_amount", null);
            }
            var orig = (Order)null;
            if (transType == 2 || transType == 3)
            {
                var origNo = Text(request, "orig_merchant_order_no");
                orig = orders.FirstOrDefault(o => o.MerchantOrderNo == origNo && o.TransType == 1 && Status(o) == 2);
                if (orig == null)
                {
                    return Envelope("40006", "Original order not found", null);
                }
                if (transType == 2)
                {
                    if (orig.Voided || orig.Refunded > 0) return Envelope("40007", "Original order cannot be voided", null);
                    orig.Voided = true;
                    amount = orig.Amount;
                }
                else
                {
                    if (orig.Voided || amount <= 0 || amount > orig.Amount - orig.Refunded) return Envelope("40008", "Refund amount exceeds the order", null);
                    orig.Refunded += amount;
                }
            }
            else if (transType != 1)
            {
                return Envelope("40003", "Unknown trans_type", null);
            }
            var n = Interlocked.Increment(ref counter);
            var order = new Order
            {
                TransNo = DateTime.UtcNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + n.ToString("D8", CultureInfo.InvariantCulture),
                MerchantOrderNo = merchantOrderNo,
                OrigMerchantOrderNo = orig?.MerchantOrderNo,
                Currency = Text(request, "price_currency") ?? orig?.Currency,
                TerminalSn = Text(request, "terminal_sn"),
                StoreNo = Text(request, "store_no"),
                TransType = transType,
                Amount = amount,
                Created = DateTime.UtcNow
            };
            orders.Add(order);
            return Envelope("0", "SUCCESS", new JsonObject
            {
                ["trans_no"] = order.TransNo,
                ["message_id"] = "M" + n.ToString("D10", CultureInfo.InvariantCulture),
                ["terminal_online_status"] = "online"
            });
        }

        /// <summary>0 while the terminal works on it, then 2 (success) or 1 (failed: a sale ending in 51).</summary>
        private static int Status(Order o)
        {
            if ((DateTime.UtcNow - o.Created).TotalMilliseconds < 150) return 0;
            return o.TransType == 1 && decimal.Remainder(o.Amount * 100, 100) == 51 ? 1 : 2;
        }

        private JsonObject Query(JsonObject request)
        {
            var transNo = Text(request, "trans_no");
            var merchantOrderNo = Text(request, "merchant_order_no");
            var order = orders.LastOrDefault(o => (!string.IsNullOrEmpty(transNo) && o.TransNo == transNo)
                                               || (string.IsNullOrEmpty(transNo) && o.MerchantOrderNo == merchantOrderNo));
            if (order == null)
            {
                return Envelope("40006", "Order not found", null);
            }
            var status = Status(order);
            var amount = order.Amount.ToString("0.00", CultureInfo.InvariantCulture);
            var data = new JsonObject
            {
                ["trans_no"] = order.TransNo,
                ["merchant_order_no"] = order.MerchantOrderNo,
                ["store_no"] = order.StoreNo,
                ["terminal_sn"] = order.TerminalSn,
                ["order_amount"] = amount,
                ["trans_amount"] = amount,
                ["tip_amount"] = "0.00",
                ["price_currency"] = order.Currency,
                ["trans_type"] = order.TransType.ToString(CultureInfo.InvariantCulture),
                ["trans_status"] = status
            };
            if (status != 0)
            {
                // The card the "terminal" read: its tail follows the amount and the order number.
                var tail = ((long)(order.Amount * 100) * 7 + order.TransNo.GetHashCode() % 97 + 10000) % 10000;
                data["trans_end_time"] = order.Created.AddMilliseconds(150).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                data["paid_amount"] = amount;
                data["pay_method_id"] = "Visa";
                data["pay_user_account_id"] = "476173******" + tail.ToString("D4", CultureInfo.InvariantCulture);
                data["pay_scenario"] = "SWIPE_CARD";
                data["ref_no"] = order.TransNo.Substring(order.TransNo.Length - 12);
            }
            return Envelope("0", "SUCCESS", data);
        }

        private JsonObject Summarize(JsonObject request)
        {
            var currency = Text(request, "price_currency");
            var groups = orders.Where(o => Status(o) == 2 && (currency == null || o.Currency == currency || o.Currency == null))
                               .GroupBy(o => o.TransType)
                               .OrderBy(g => g.Key);
            var list = new JsonArray();
            var total = 0;
            foreach (var g in groups)
            {
                total += g.Count();
                list.Add(new JsonObject
                {
                    ["pay_method_id"] = "Visa",
                    ["trans_type"] = g.Key.ToString(CultureInfo.InvariantCulture),
                    ["total_num"] = g.Count().ToString(CultureInfo.InvariantCulture),
                    ["total_order_amount"] = g.Sum(o => o.Amount).ToString("0.00", CultureInfo.InvariantCulture),
                    ["total_trans_amount"] = g.Sum(o => o.Amount).ToString("0.00", CultureInfo.InvariantCulture)
                });
            }
            return Envelope("0", "SUCCESS", new JsonObject { ["total"] = total.ToString(CultureInfo.InvariantCulture), ["list"] = list });
        }

        private JsonObject Envelope(string code, string msg, JsonObject data)
        {
            var psn = Guid.NewGuid().ToString("N");
            // The sign value is a Base64 SHA-256 hash of code, msg, data and psn, with no private
            // key involved. It is not an RSA2 signature.
            return new JsonObject
            {
                ["code"] = code,
                ["msg"] = msg,
                ["data"] = data?.ToJsonString(),
                ["psn"] = psn,
                // The gateway signs its replies; the plugin does not check the signature.
                ["sign"] = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(code + msg + data?.ToJsonString() + psn)))
            };
        }
    }
}

// Stand-in for the RazorPay (Ezetap) push-to-pay web API (part 059), over HTTP on 127.0.0.1: every call
// is a JSON POST carrying appKey and username. Under /api/3.0/p2padapter/: pay (pushes the payment to
// the device named in pushTo), status (P2P_DEVICE_SENT while the customer is at the device, for the first 6 polls, each held 100 ms,
// then P2P_DEVICE_TXN_DONE, or P2P_DEVICE_CANCELED after a cancel) and cancel (only for the device the
// payment went to). Under /api/2.0/: payment/unified/refund, payment/void, txn/details (by
// externalRefNumber) and ca/portal/fetch/data (norneno_receipt_api by the receipt URL's short code,
// norneno_shiftSummary totals). The customer pays by UPI when the mode asked is UPI, else by card; the
// issuer declines an amount whose paise are 51. Errors come back with errorCode/errorMessage.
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
    public class RazorPayStandIn : IStandIn
    {
        public string Name => "razorpay";
        public int DefaultPort => 8059;

        private sealed class Payment
        {
            public string P2pId, DeviceId, Mode, ExternalRef, Username;
            public decimal Amount;
            public int Polls;
            public bool CancelRequested;
            public Txn Txn;
        }

        private sealed class Txn
        {
            public string TxnId, ExternalRef, Status, Mode, ShortCode, Username, Category, Date;
            public decimal Amount, Refunded;
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, Payment> payments = new Dictionary<string, Payment>();
        private readonly List<Txn> txns = new List<Txn>();
        private int counter;
        private int port;

        public Task RunAsync(int port, CancellationToken cancellationToken)
        {
            this.port = port;
            return HttpListenerServer.RunAsync(port, context => Handle(context), cancellationToken);
        }

        private void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            int status = 200;
            JsonObject answer;
            try
            {
                var request = JsonNode.Parse(body).AsObject();
                if (string.IsNullOrEmpty((string)request["appKey"]) || string.IsNullOrEmpty((string)request["username"]))
                {
                    answer = Error("EZETAP_0000004", "Invalid app key or username");
                }
                else
                {
                    lock (sync) answer = Route(context.Request.HttpMethod, context.Request.Url.AbsolutePath, request);
                    if (answer == null) (status, answer) = (404, Error("NOT_FOUND", "No such API"));
                }
            }
            catch (Exception e)
            {
                (status, answer) = (400, Error("BAD_REQUEST", e.Message));
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JsonObject Route(string method, string path, JsonObject request)
        {
            if (method != "POST") return null;
            switch (path)
            {
                case "/api/3.0/p2padapter/pay": return Pay(request);
                case "/api/3.0/p2padapter/status": return Status(request);
                case "/api/3.0/p2padapter/cancel": return Cancel(request);
                case "/api/2.0/payment/unified/refund": return Refund(request);
                case "/api/2.0/payment/void": return Void(request);
                case "/api/2.0/txn/details": return Details(request);
                case "/api/2.0/ca/portal/fetch/data": return Fetch(request);
                default: return null;
            }
        }

        private JsonObject Pay(JsonObject request)
        {
            var amount = (decimal)request["amount"];
            var deviceId = (string)request["pushTo"]?["deviceId"];
            if (amount <= 0) return Error("EZETAP_0000152", "Invalid amount");
            if (deviceId == null || !deviceId.EndsWith("|ezetap_android") || string.IsNullOrWhiteSpace(deviceId.Substring(0, deviceId.Length - "|ezetap_android".Length)))
            {
                return Error("P2P_INVALID_DEVICE", "No device " + deviceId);
            }
            var payment = new Payment
            {
                P2pId = "P2P" + (++counter).ToString("D8"),
                DeviceId = deviceId,
                Mode = (string)request["mode"] ?? "ALL",
                ExternalRef = (string)request["externalRefNumber"],
                Username = (string)request["username"],
                Amount = amount,
            };
            payments[payment.P2pId] = payment;
            return new JsonObject { ["success"] = true, ["p2pRequestId"] = payment.P2pId, ["messageCode"] = "P2P_DEVICE_SENT", ["message"] = "PushToPay Notification has been Sent to device." };
        }

        private JsonObject Status(JsonObject request)
        {
            if (!payments.TryGetValue((string)request["origP2pRequestId"] ?? "", out var payment)) return Error("P2P_INVALID_REQUEST", "Unknown request");
            if (payment.CancelRequested)
            {
                return new JsonObject { ["success"] = true, ["messageCode"] = "P2P_DEVICE_CANCELED", ["message"] = "Payment cancelled on request", ["status"] = "CANCELED", ["p2pRequestId"] = payment.P2pId };
            }
            if (payment.Txn == null && ++payment.Polls <= 6)
            {
                // While the customer is at the device the service holds the poll a little (long polling).
                Monitor.Wait(sync, 100);
                return new JsonObject { ["success"] = true, ["messageCode"] = "P2P_DEVICE_SENT", ["message"] = "PushToPay Notification has been Sent to device.", ["p2pRequestId"] = payment.P2pId };
            }
            if (payment.Txn == null)
            {
                payment.Txn = NewTxn(payment.ExternalRef, payment.Amount, payment.Mode == "UPI" ? "UPI" : "CARD", payment.Username, "SALE",
                    decimal.Remainder(payment.Amount * 100, 100) == 51 ? "FAILED" : "AUTHORIZED");
            }
            var answer = TxnJson(payment.Txn);
            answer["messageCode"] = "P2P_DEVICE_TXN_DONE";
            answer["message"] = payment.Txn.Status == "AUTHORIZED" ? "Transaction approved" : "Transaction declined";
            answer["p2pRequestId"] = payment.P2pId;
            return answer;
        }

        private JsonObject Cancel(JsonObject request)
        {
            if (!payments.TryGetValue((string)request["origP2pRequestId"] ?? "", out var payment)) return Error("P2P_INVALID_REQUEST", "Unknown request");
            if ((string)request["pushTo"]?["deviceId"] != payment.DeviceId)
            {
                return new JsonObject { ["success"] = false, ["errorCode"] = "P2P_INVALID_DEVICE", ["errorMessage"] = "Cancel must name the device the payment was pushed to" };
            }
            if (payment.Txn != null)
            {
                return new JsonObject { ["success"] = false, ["messageCode"] = "P2P_DEVICE_TXN_DONE", ["message"] = "The payment is already complete" };
            }
            payment.CancelRequested = true;
            Monitor.PulseAll(sync);
            return new JsonObject { ["success"] = true, ["messageCode"] = "P2P_STATUS_IN_CANCELED_FROM_EXTERNAL_SYSTEM", ["message"] = "Cancelled", ["p2pRequestId"] = payment.P2pId };
        }

        private JsonObject Refund(JsonObject request)
        {
            var original = txns.FirstOrDefault(t => t.TxnId == (string)request["originalTransactionId"] && t.Category == "SALE" && t.Status == "AUTHORIZED");
            if (original == null) return Error("EZETAP_0000183", "Original transaction not found");
            var amount = (decimal)request["amount"];
            if (amount <= 0 || original.Refunded + amount > original.Amount) return Error("EZETAP_0000185", "Refund amount exceeds the refundable amount");
            original.Refunded += amount;
            return TxnJson(NewTxn(original.ExternalRef, amount, original.Mode, (string)request["username"], "REFUND", "REFUNDED"));
        }

        private JsonObject Void(JsonObject request)
        {
            var original = txns.FirstOrDefault(t => t.TxnId == (string)request["txnId"] && t.Category == "SALE");
            if (original == null || original.Status != "AUTHORIZED" || original.Refunded > 0) return Error("EZETAP_0000190", "Transaction cannot be voided");
            original.Status = "VOIDED";
            return TxnJson(original);
        }

        private JsonObject Details(JsonObject request)
        {
            var txn = txns.LastOrDefault(t => t.ExternalRef == (string)request["externalRefNumber"]);
            return txn == null ? Error("EZETAP_0000078", "Transaction not found") : TxnJson(txn);
        }

        private JsonObject Fetch(JsonObject request)
        {
            var type = (string)request["data"]?["type"];
            var payload = request["data"]?["payload"];
            if (type == "norneno_receipt_api")
            {
                var txn = txns.FirstOrDefault(t => t.ShortCode == (string)payload?["shortCode"]);
                if (txn == null) return Error("EZETAP_0000079", "Receipt not found");
                var merchant = (bool?)payload?["isMerchantCopy"] == true;
                var lines = new List<string>
                {
                    "RAZORPAY POS",
                    txn.Category + "\t" + txn.Status,
                    "AMOUNT\tINR " + txn.Amount.ToString("0.00", CultureInfo.InvariantCulture),
                    "TXN ID\t" + txn.TxnId,
                    txn.Mode == "UPI" ? "PAID BY UPI" : "CARD\t" + Pan(txn),
                    merchant ? "MERCHANT COPY" : "CUSTOMER COPY"
                };
                return new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["response"] = new JsonArray(new JsonObject { ["receiptString"] = string.Join("\r\n", lines), ["status"] = true }) } };
            }
            if (type == "norneno_shiftSummary")
            {
                var user = (string)payload?["username"];
                var day = (string)payload?["startDate"];
                var ofShift = txns.Where(t => t.Username == user && t.Date == day && (t.Status == "AUTHORIZED" || t.Status == "REFUNDED")).ToList();
                var modes = new JsonArray(ofShift.GroupBy(t => t.Mode).OrderBy(g => g.Key).Select(g => (JsonNode)new JsonObject
                {
                    ["paymentMode"] = g.Key,
                    ["transactionCategorySummaryList"] = new JsonArray(g.GroupBy(t => t.Category).OrderBy(c => c.Key).Select(c => (JsonNode)new JsonObject
                    {
                        ["transactionCategory"] = c.Key,
                        ["count"] = c.Count(),
                        ["amount"] = (double)c.Sum(t => t.Amount)
                    }).ToArray())
                }).ToArray());
                var total = ofShift.Sum(t => t.Category == "REFUND" ? -t.Amount : t.Amount);
                return new JsonObject
                {
                    ["success"] = true,
                    ["data"] = new JsonObject { ["response"] = new JsonArray(new JsonObject { ["success"] = true, ["username"] = user, ["txnShiftSummary"] = new JsonObject { ["date"] = day, ["paymentModeSummaryList"] = modes, ["grandTotal"] = (double)total, ["count"] = ofShift.Count } }) }
                };
            }
            return Error("EZETAP_0000003", "Unknown data type " + type);
        }

        private Txn NewTxn(string externalRef, decimal amount, string mode, string username, string category, string status)
        {
            var txn = new Txn
            {
                TxnId = "T" + DateTime.UtcNow.ToString("yyMMdd", CultureInfo.InvariantCulture) + (++counter).ToString("D8"),
                ExternalRef = externalRef,
                Amount = amount,
                Mode = mode,
                Username = username,
                Category = category,
                Status = status,
                Date = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            };
            txn.ShortCode = "r" + counter.ToString("x6");
            txns.Add(txn);
            return txn;
        }

        private JsonObject TxnJson(Txn txn)
        {
            var json = new JsonObject
            {
                ["success"] = true,
                ["status"] = txn.Status,
                ["txnId"] = txn.TxnId,
                ["externalRefNumber"] = txn.ExternalRef,
                ["amount"] = txn.Amount,
                ["totalAmount"] = txn.Amount,
                ["amountOriginal"] = txn.Amount,
                ["amountCashBack"] = 0,
                ["currencyCode"] = "INR",
                ["paymentMode"] = txn.Mode,
                ["username"] = txn.Username,
                ["batchNumber"] = "B" + txn.Date.Replace("-", ""),
                ["orderNumber"] = txn.ExternalRef,
                ["readableChargeSlipDate"] = txn.Date,
                ["receiptUrl"] = $"http://127.0.0.1:{port}/r/{txn.ShortCode}",
                ["txnType"] = txn.Category
            };
            // The authorisation code in this stub is a hash of the transaction id, so the same id
            // always gives the same six digits, whereas a live payment's code comes from the card
            // issuer's approval.
            if (txn.Status == "AUTHORIZED" || txn.Status == "REFUNDED" || txn.Status == "VOIDED") json["authCode"] = (txn.TxnId.Aggregate(7, (h, c) => (h * 31 + c) % 1000000)).ToString("D6");
            if (txn.Mode == "CARD")
            {
                // In this stub the card type follows the amount (CREDIT above 1000, else DEBIT)
                // and the brand is always VISA, whereas a live payment reports the card the
                // customer actually presented.
                json["paymentCardType"] = txn.Amount > 1000 ? "CREDIT" : "DEBIT";
                json["paymentCardBrand"] = "VISA";
                json["formattedPan"] = Pan(txn);
                json["cardType"] = "VISA";
            }
            else
            {
                json["paymentCardType"] = "UNKNOWN";
            }
            return json;
        }

        /// <summary>
        /// The masked number here is a fixed test prefix plus the last four characters of the
        /// transaction id, so it carries no digits of any card.
        /// </summary>
        private static string Pan(Txn txn) => "4111-11XX-XXXX-" + (txn.TxnId.Length >= 4 ? txn.TxnId.Substring(txn.TxnId.Length - 4) : "0000");

        private static JsonObject Error(string code, string message) => new JsonObject { ["success"] = false, ["errorCode"] = code, ["errorMessage"] = message };
    }
}

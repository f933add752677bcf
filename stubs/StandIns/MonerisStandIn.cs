// Stand-in for the Moneris cloud terminal API and its gift card (Ernex) host (part 027), over
// plain http on 127.0.0.1. Cloud: a POST of {storeId, apiToken, terminalId, txnType, request{…}}
// is validated ({"receipt":{"Error":"false","ResponseCode":"001","ReceiptUrl":…}}) and its result
// is polled at ReceiptUrl: the first GET answers "not completed", the next the result computed
// from the request (amount echoed, cents .51 declined "051", cents .41 cancelled at the PIN pad:
// error 401, cents .61 timed out at the terminal: ResponseCode "null" and no ErrorCode; corrections, refunds and completions need the txnNumber of a kept transaction;
// getReceipt prints the last transaction; openTotal/batchClose total the batch; initialization,
// tipPercentageEnablement and pedCodeDownload answer InitRequired "false" (applied) when the request
// holds what they apply — initialization the message's terminalId, tips enableTip 0/1 with
// percentages 0-100, a code download a numeric port — else "true"). Gift cards: a POST
// of <request><store_id/><api_token/><kind>…</kind></request> to /gateway/ernex is answered with a
// <response><receipt>…</receipt></response> that keeps the card's balance.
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
using System.Xml.Linq;

namespace StandIns
{
    public class MonerisStandIn : IStandIn
    {
        public string Name => "moneris";
        public int DefaultPort => 4430;

        private sealed class Txn
        {
            public string TransId, OrderId, TxnType, CardType;
            public decimal Amount;
            public bool Corrected;
        }

        private readonly object gate = new object();
        private readonly Dictionary<int, (JsonObject Result, int Polls)> jobs = new Dictionary<int, (JsonObject, int)>();
        private readonly List<Txn> batch = new List<Txn>();
        private Txn last;
        private int sequence;
        private int batchNumber = 1;
        private decimal giftBalance;
        private bool giftActive;
        private int port;

        public Task RunAsync(int port, CancellationToken cancellationToken)
        {
            this.port = port;
            return HttpListenerServer.RunAsync(port, context => Serve(context), cancellationToken);
        }

        private void Serve(HttpListenerContext context)
        {
            string text;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            string path = context.Request.Url.AbsolutePath;
            string body, type = "application/json";
            int status = 200;
            try
            {
                if (path.EndsWith("/gateway/ernex", StringComparison.Ordinal))
                {
                    body = Ernex(XDocument.Parse(text).Root).ToString(SaveOptions.DisableFormatting);
                    type = "application/xml";
                }
                else if (context.Request.HttpMethod == "GET" && path.StartsWith("/receipt/", StringComparison.Ordinal))
                    body = Poll(int.Parse(path.Substring("/receipt/".Length), CultureInfo.InvariantCulture)).ToJsonString();
                else
                    body = Submit(JsonNode.Parse(text).AsObject()).ToJsonString();
            }
            catch (Exception ex) when (ex is FormatException || ex is System.Text.Json.JsonException || ex is System.Xml.XmlException || ex is KeyNotFoundException || ex is InvalidOperationException)
            {
                status = 400;
                body = new JsonObject { ["receipt"] = new JsonObject { ["Error"] = "true", ["ResponseCode"] = "999", ["Message"] = ex.Message } }.ToJsonString();
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JsonObject Submit(JsonObject request)
        {
            if (string.IsNullOrWhiteSpace((string)request["storeId"]) || string.IsNullOrWhiteSpace((string)request["apiToken"]) || string.IsNullOrWhiteSpace((string)request["terminalId"]))
                return new JsonObject { ["receipt"] = new JsonObject { ["Error"] = "true", ["ResponseCode"] = "103", ["Message"] = "Store, token and terminal are required" } };
            int id;
            lock (gate)
            {
                id = ++sequence;
                jobs[id] = (Result(request, id), 0);
            }
            return new JsonObject { ["receipt"] = new JsonObject { ["Error"] = "false", ["ResponseCode"] = "001", ["Completed"] = "false", ["ReceiptUrl"] = $"http://127.0.0.1:{port}/receipt/{id}" } };
        }

        private JsonObject Poll(int id)
        {
            lock (gate)
            {
                if (!jobs.TryGetValue(id, out var job)) throw new KeyNotFoundException("no receipt " + id);
                jobs[id] = (job.Result, job.Polls + 1);
                if (job.Polls == 0)
                    return new JsonObject { ["receipt"] = new JsonObject { ["Completed"] = "false", ["Error"] = "false", ["Message"] = "Processing" } };
                return new JsonObject { ["receipt"] = (JsonObject)job.Result.DeepClone() };
            }
        }

        private JsonObject Result(JsonObject message, int id)
        {
            string txnType = (string)message["txnType"];
            var request = message["request"] as JsonObject ?? new JsonObject();
            var now = DateTime.Now;
            var result = new JsonObject { ["Completed"] = "true", ["Error"] = "false", ["TxnName"] = txnType, ["Message"] = "Done", ["TransDate"] = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), ["TransTime"] = now.ToString("HH:mm:ss", CultureInfo.InvariantCulture), ["TerminalId"] = (string)message["terminalId"] };
            switch (txnType)
            {
                case "purchase":
                case "preauth":
                case "refund":
                case "purchaseCorrection":
                case "completion":
                {
                    decimal amount = decimal.Parse((string)request["amount"] ?? "0", CultureInfo.InvariantCulture);
                    string txnNumber = (string)request["txnNumber"];
                    long cents = (long)(amount * 100) % 100;
                    if (cents == 41)
                    {
                        result["Error"] = "true";
                        result["ErrorCode"] = "401";
                        result["Message"] = "Cancelled at the PIN pad";
                        return result;
                    }
                    if (cents == 61)
                    {
                        result["ResponseCode"] = "null";
                        result["TimedOut"] = "true";
                        result["Message"] = "Timed out";
                        return result;
                    }
                    Txn original = null;
                    if (txnType != "purchase" && txnType != "preauth" && txnNumber != null)
                    {
                        original = batch.FirstOrDefault(t => t.TransId == txnNumber && !t.Corrected);
                        if (original == null || (txnType == "completion" && original.TxnType != "preauth"))
                        {
                            result["Error"] = "true";
                            result["ErrorCode"] = "607";
                            result["Message"] = "Original transaction not found";
                            return result;
                        }
                    }
                    string code = cents == 51 ? "051" : "027";
                    string cardType = (string)request["entryMethod"] == "B" ? "P" : "C1";
                    var txn = new Txn { TransId = "66" + id.ToString("0000000", CultureInfo.InvariantCulture), OrderId = (string)request["orderId"], TxnType = txnType, CardType = cardType, Amount = amount };
                    if (code == "027")
                    {
                        if (txnType == "purchaseCorrection" && original != null) original.Corrected = true;
                        batch.Add(txn);
                    }
                    last = txn;
                    result["ResponseCode"] = code;
                    result["TransId"] = txn.TransId;
                    result["ReceiptId"] = txn.OrderId;
                    result["Amount"] = amount.ToString("0.00", CultureInfo.InvariantCulture);
                    result["Pan"] = cardType == "P" ? "************5678" : "************1234";
                    result["CardType"] = cardType;
                    result["CvmIndicator"] = cardType == "P" ? "P" : "S";
                    result["Message"] = code == "027" ? "APPROVED" : "DECLINED";
                    return result;
                }
                case "getReceipt":
                {
                    if (last == null) return result;
                    string copy = (string)request["receiptType"] == "M" ? "MERCHANT COPY" : "CUSTOMER COPY";
                    result["TxnName"] = last.TxnType;
                    result["Receipt"] = $"{copy}\r\n{last.TxnType.ToUpperInvariant()}   ${last.Amount.ToString("0.00", CultureInfo.InvariantCulture)}\r\n\r\nTRANS ID   {last.TransId}";
                    return result;
                }
                case "openTotal":
                case "batchClose":
                {
                    var sales = batch.Where(t => (t.TxnType == "purchase" || t.TxnType == "completion") && !t.Corrected).ToList();
                    var refunds = batch.Where(t => t.TxnType == "refund").ToList();
                    var corrections = batch.Where(t => t.TxnType == "purchaseCorrection").ToList();
                    foreach (var side in new[] { "Host", "Device" })
                    {
                        result[side + "PurchaseCount"] = sales.Count.ToString(CultureInfo.InvariantCulture);
                        result[side + "PurchaseTotal"] = sales.Sum(t => t.Amount).ToString("0.00", CultureInfo.InvariantCulture);
                        result[side + "RefundCount"] = refunds.Count.ToString(CultureInfo.InvariantCulture);
                        result[side + "RefundTotal"] = refunds.Sum(t => t.Amount).ToString("0.00", CultureInfo.InvariantCulture);
                        result[side + "CorrectionCount"] = corrections.Count.ToString(CultureInfo.InvariantCulture);
                        result[side + "CorrectionTotal"] = corrections.Sum(t => t.Amount).ToString("0.00", CultureInfo.InvariantCulture);
                        result[side + "PaymentCount"] = "0";
                        result[side + "PaymentTotal"] = "0.00";
                        result[side + "PaymentCorrectionCount"] = "0";
                        result[side + "PaymentCorrectionTotal"] = "0.00";
                        result[side + "CreditCount"] = refunds.Count.ToString(CultureInfo.InvariantCulture);
                    }
                    result["BatchNumber"] = batchNumber.ToString("000", CultureInfo.InvariantCulture);
                    if (txnType == "batchClose")
                    {
                        batch.Clear();
                        batchNumber++;
                    }
                    return result;
                }
                case "encryptedCardRead":
                    result["EncryptedTrack2"] = "\u001D" + "ENC" + id.ToString("000000", CultureInfo.InvariantCulture) + "6035710000001234" + "\u001C";
                    return result;
                case "pair":
                    result["Paired"] = string.IsNullOrEmpty((string)request["pairingToken"]) ? "false" : "true";
                    if (result["Paired"].ToString() == "false") { result["Error"] = "true"; result["ErrorCode"] = "154"; }
                    result["PairingToken"] = (string)request["pairingToken"];
                    return result;
                case "unpair":
                    result["Paired"] = "false";
                    return result;
                case "initialization":
                case "tipPercentageEnablement":
                case "pedCodeDownload":
                case "cashback":
                case "surcharge":
                    result["ResponseCode"] = "000";
                    if (txnType != "cashback" && txnType != "surcharge")
                        result["InitRequired"] = Applied(txnType, message, request) ? "false" : "true";
                    return result;
            }
            result["Error"] = "true";
            result["ErrorCode"] = "990";
            return result;
        }

        private static bool Applied(string txnType, JsonObject message, JsonObject request)
        {
            string S(string name) => (string)request[name];
            if (txnType == "initialization") return S("terminalId") == (string)message["terminalId"];
            if (txnType == "pedCodeDownload") return int.TryParse(S("port"), NumberStyles.None, CultureInfo.InvariantCulture, out _);
            return (S("enableTip") == "0" || S("enableTip") == "1")
                && new[] { 1, 2, 3 }.All(i => int.TryParse(S("predefinedPercentage" + i), NumberStyles.None, CultureInfo.InvariantCulture, out int p) && p <= 100);
        }

        private XElement Ernex(XElement request)
        {
            var tx = request.Elements().FirstOrDefault(e => e.Name != "store_id" && e.Name != "api_token");
            string kind = tx?.Name.LocalName ?? "";
            string V(string name) => tx?.Element(name)?.Value;
            decimal amount = decimal.TryParse(V("amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var a) ? a : 0m;
            var now = DateTime.Now;
            string code = "000";
            string transType = "00";
            var r = new XElement("receipt");
            lock (gate)
            {
                int n = ++sequence;
                decimal before = giftBalance;
                if (kind != "ernex_initialization" && string.IsNullOrEmpty(V("enc_track2")) && kind != "ernex_gift_void")
                    code = "476";
                else switch (kind)
                {
                    case "enc_ernex_gift_activation":
                        if (amount <= 0) code = "481";
                        else { giftActive = true; giftBalance += amount; }
                        transType = "03";
                        break;
                    case "enc_ernex_gift_purchase":
                        if (!giftActive || amount > giftBalance) code = "481";
                        else giftBalance -= amount;
                        break;
                    case "enc_ernex_gift_ind_refund":
                        if (!giftActive) code = "481"; else giftBalance += amount;
                        transType = "01";
                        break;
                    case "ernex_gift_void":
                        transType = "02";
                        break;
                    case "enc_ernex_gift_card_inq":
                        if (!giftActive) code = "481";
                        transType = "04";
                        break;
                    case "enc_ernex_gift_deactivation":
                        if (!giftActive) code = "481";
                        else { giftActive = false; giftBalance = 0; }
                        transType = "05";
                        break;
                    case "ernex_initialization":
                        break;
                    default:
                        code = "999";
                        break;
                }
                r.Add(new XElement("ResponseCode", code), new XElement("Complete", "true"), new XElement("TimedOut", "false"),
                    new XElement("Message", code == "000" ? "APPROVED" : "DECLINED"), new XElement("DisplayText", code == "000" ? "APPROVED" : "DECLINED"),
                    new XElement("TransType", transType), new XElement("TransDate", now.ToString("yyMMdd", CultureInfo.InvariantCulture)),
                    new XElement("TransTime", now.ToString("HHmmss", CultureInfo.InvariantCulture)), new XElement("ReceiptId", V("order_id") ?? ""),
                    new XElement("TxnNumber", "77" + n.ToString("0000000", CultureInfo.InvariantCulture)), new XElement("ReferenceNum", n.ToString(CultureInfo.InvariantCulture)),
                    new XElement("HostReferenceNum", "H" + n.ToString("000000", CultureInfo.InvariantCulture)), new XElement("CardHolderName", "GIFT HOLDER"),
                    new XElement("Language", "1"), new XElement("BatchNo", batchNumber.ToString("000", CultureInfo.InvariantCulture)),
                    new XElement("CardStatus", giftActive ? "Active" : "Inactive"),
                    new XElement("Benefit", amount.ToString("0.00", CultureInfo.InvariantCulture)), new XElement("ActivationCharge", amount.ToString("0.00", CultureInfo.InvariantCulture)),
                    new XElement("InitialAmount", amount.ToString("0.00", CultureInfo.InvariantCulture)),
                    new XElement("InitialBalance", giftBalance.ToString("0.00", CultureInfo.InvariantCulture)),
                    new XElement("CurrentBalance", giftBalance.ToString("0.00", CultureInfo.InvariantCulture)),
                    new XElement("RemainingBalance", (kind == "enc_ernex_gift_deactivation" ? before : giftBalance).ToString("0.00", CultureInfo.InvariantCulture)),
                    new XElement("CardCodes", new XElement("CardCode", new XAttribute("code", "GC"),
                        new XElement("MaskedPan", "60351234"), new XElement("CardType", "GIFT"), new XElement("InitialAmountPrompt", "Enter amount"),
                        new XElement("RecordType", new XAttribute("code", "02"), new XElement("InfoPromptText", "Gift card"), new XElement("CardDescription", "Store gift card")),
                        new XElement("RecordType", new XAttribute("code", "03"), new XElement("InfoPromptText", "Carte cadeau"), new XElement("CardDescription", "Carte cadeau du magasin")))));
            }
            return new XElement("response", r);
        }
    }
}

// Stand-in for the Telsarel UTG service (part 024): its REST API over plain http on 127.0.0.1
// (the plugin's "Use HTTPS" setting off), under /api/rest/v1. Answers are computed from the
// request: the amount approved is the amount asked (cents .51 declined "D", cents .55 cancelled by
// the customer: error 9551, a total above 999,999.99: error 9838), transactions are kept by invoice
// for lookup (GET), void (DELETE), capture and pre-auth update, gift cards keep their balance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>
    /// Answers each HTTP request with JSON built from the request. Serve reads the body and passes
    /// it to Answer, which checks the AccessToken header and the /api/rest/v1 prefix, then
    /// dispatches on the rest of the path. Sale, refund, authorization and capture store a deep
    /// copy of their Result under the invoice, and a capture needs that invoice to be stored
    /// already. GET and DELETE on /transactions/invoice take the invoice from a header: GET returns
    /// the stored copy, and DELETE sets its saleFlag to C. A single gift card balance and active
    /// flag are shared by all requests under the gate lock. Answers built by Answer and Error are
    /// wrapped in a result array, and errors, including parse failures mapped to code 9824, get
    /// status 400.
    /// </summary>
    public class TelsarelStandIn : IStandIn
    {
        public string Name => "telsarel";
        public int DefaultPort => 2770;

        private const string Prefix = "/api/rest/v1";
        private readonly object gate = new object();
        private readonly Dictionary<string, JsonObject> transactions = new Dictionary<string, JsonObject>();
        private decimal giftCardBalance;
        private bool giftCardActive;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Serve(context), cancellationToken);

        private void Serve(HttpListenerContext context)
        {
            int status;
            JsonObject body;
            try
            {
                string text;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    text = reader.ReadToEnd();
                (status, body) = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers, text);
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException || ex is FormatException)
            {
                (status, body) = Error(9824, 0, "Invalid request", ex.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, JsonObject) Answer(string method, string path, System.Collections.Specialized.NameValueCollection headers, string text)
        {
            if (string.IsNullOrEmpty(headers["AccessToken"]))
                return Error(9862, 2, "Access token not found", "No AccessToken header");
            if (!path.StartsWith(Prefix, StringComparison.Ordinal))
                return Error(9861, 0, "Invalid operation", "Unknown path " + path);
            path = path.Substring(Prefix.Length);

            if (path == "/transactions/invoice")
            {
                string invoice = headers["Invoice"];
                lock (gate)
                {
                    if (invoice == null || !transactions.TryGetValue(invoice, out var stored))
                        return Error(9815, 0, "Transaction not found", "No transaction with invoice " + invoice);
                    if (method == "GET")
                        return (200, Wrap((JsonObject)stored.DeepClone()));
                    if (method == "DELETE")
                    {
                        var voided = (JsonObject)stored.DeepClone();
                        voided["transaction"]["saleFlag"] = "C";
                        transactions[invoice] = voided;
                        return (200, Wrap((JsonObject)voided.DeepClone()));
                    }
                }
                return Error(9861, 0, "Invalid operation", method + " " + path);
            }

            var request = Parse(text);
            string invoiceNo = (string)request["transaction"]?["invoice"] ?? "";
            decimal total = request["amount"]?["total"] != null ? (decimal)request["amount"]["total"] : 0m;
            decimal tax = request["amount"]?["tax"] != null ? (decimal)request["amount"]["tax"] : 0m;
            decimal tip = request["amount"]?["tip"] != null ? (decimal)request["amount"]["tip"] : 0m;

            switch (path)
            {
                case "/transactions/sale":
                case "/transactions/refund":
                case "/transactions/authorization":
                case "/transactions/capture":
                {
                    if (total > 999999.99m)
                        return Error(9838, 0, "Amount too high", "Total amount can not be higher than 999,999.99");
                    long cents = (long)(total * 100) % 100;
                    if (cents == 55)
                        return Error(9551, 0, "Cancelled", "Transaction cancelled by the customer");
                    string flag = path == "/transactions/refund" ? "S" : path == "/transactions/capture" ? "A" : "P";
                    if (path == "/transactions/capture")
                    {
                        lock (gate)
                            if (!transactions.ContainsKey(invoiceNo))
                                return Error(9815, 0, "Transaction not found", "No authorization with invoice " + invoiceNo);
                    }
                    string responseCode = cents == 51 ? "D" : "A";
                    var options = request["apiOptions"]?.AsArray();
                    string ebt = null;
                    if (options != null)
                        foreach (var o in options)
                            if (((string)o).StartsWith("EBT", StringComparison.Ordinal)) ebt = (string)o;
                    var result = Result(invoiceNo, total, tax, tip, responseCode, flag,
                        (string)request["card"]?["type"] == "GC" ? "GC" : ebt != null ? "EB" : "VS",
                        (string)request["card"]?["token"]?["value"], ebt);
                    lock (gate) transactions[invoiceNo] = (JsonObject)result.DeepClone();
                    return (200, Wrap(result));
                }
                case "/giftcards/activate":
                case "/giftcards/reload":
                case "/giftcards/balance":
                case "/giftcards/deactivate":
                {
                    string code = "A";
                    var card = new JsonObject { ["number"] = "603571******4321", ["type"] = "GC", ["entryMode"] = (string)request["card"]?["present"] == "N" ? "M" : "E" };
                    lock (gate)
                    {
                        switch (path)
                        {
                            case "/giftcards/activate":
                                if (giftCardActive || total <= 0) code = "D";
                                else { giftCardActive = true; giftCardBalance = total; }
                                break;
                            case "/giftcards/reload":
                                if (!giftCardActive || total <= 0) code = "D";
                                else giftCardBalance += total;
                                break;
                            case "/giftcards/balance":
                                if (!giftCardActive) code = "D";
                                break;
                            case "/giftcards/deactivate":
                                if (!giftCardActive) code = "D";
                                giftCardActive = false;
                                giftCardBalance = 0;
                                break;
                        }
                        if (path == "/giftcards/deactivate")
                            card["deactivationReason"] = (string)request["card"]?["deactivationReason"];
                        else
                            card["balance"] = new JsonObject { ["amount"] = giftCardBalance };
                    }
                    var result = new JsonObject
                    {
                        ["dateTime"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                        ["amount"] = new JsonObject { ["total"] = total },
                        ["card"] = card,
                        ["transaction"] = new JsonObject { ["invoice"] = invoiceNo, ["responseCode"] = code }
                    };
                    return (200, Wrap(result));
                }
            }
            return Error(9861, 0, "Invalid operation", "Unknown path " + path);
        }

        /// <summary>The plugin sends its JSON text through RestSharp's AddJsonBody, which may quote it once more.</summary>
        private static JsonObject Parse(string text)
        {
            var node = JsonNode.Parse(text);
            if (node is JsonValue value && value.TryGetValue<string>(out var inner))
                node = JsonNode.Parse(inner);
            return node.AsObject();
        }

        private static JsonObject Result(string invoice, decimal total, decimal tax, decimal tip, string responseCode, string saleFlag, string cardType, string token, string ebt)
        {
            string auth = responseCode == "A" ? ((long)(total * 100) % 1000000).ToString("000000", CultureInfo.InvariantCulture) : "";
            string word = responseCode == "A" ? "APPROVED" : "DECLINED";
            string lines = $"{(ebt ?? "SALE")}\r\nINVOICE {invoice}\r\nTOTAL {total.ToString("0.00", CultureInfo.InvariantCulture)}\r\n{word} {auth}";
            return new JsonObject
            {
                ["dateTime"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                ["amount"] = new JsonObject { ["total"] = total, ["tax"] = tax, ["tip"] = tip },
                ["card"] = new JsonObject
                {
                    ["number"] = "************1111",
                    ["type"] = cardType,
                    ["entryMode"] = token != null ? "M" : "C",
                    ["token"] = new JsonObject { ["value"] = token ?? "TKN" + invoice }
                },
                ["transaction"] = new JsonObject { ["invoice"] = invoice, ["responseCode"] = responseCode, ["saleFlag"] = saleFlag, ["authorizationCode"] = auth },
                ["receipt"] = new JsonArray
                {
                    new JsonObject { ["key"] = "MerchantText", ["printValue"] = "MERCHANT COPY\r\n" + lines },
                    new JsonObject { ["key"] = "CustomerText", ["printValue"] = "CUSTOMER COPY\r\n" + lines }
                }
            };
        }

        private static JsonObject Wrap(JsonObject result) => new JsonObject { ["result"] = new JsonArray { result } };

        private static (int, JsonObject) Error(int primary, int secondary, string shortText, string longText) =>
            (400, Wrap(new JsonObject { ["error"] = new JsonObject { ["primaryCode"] = primary, ["secondaryCode"] = secondary, ["shortText"] = shortText, ["longText"] = longText } }));
    }
}

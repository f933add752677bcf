// Stand-in for the local payment client that part 065 (FreedomPay) reaches over HTTP on 127.0.0.1: an XML <POSRequest>
// POSTed to "/" answered by an XML <POSResponse> (Decision A approved, B partly approved, C declined, R needs voice
// authorisation; ErrorCode 100 ok, 102 failed, 3139 voice authorisation needed). The card rules come from the request:
// cents ending 51 are declined, ending 11 need a verbal authorisation code, ending 75 have the cardholder take
// cashback of a quarter of the amount on the pin pad (CashBackAmount), above 500.00 need a signature; with
// AllowPartial=Y an amount above 1000.00 is approved for 1000.00. Refund, Void and Capture name the original by
// RequestId (a refund or capture at most its amount, a void once); Cancel drops the transaction with the same
// MerchantReferenceCode; a token sale or refund needs a token this client issued; gift cards (CardType gc) hold a
// balance that Activate sets, Reload raises, a sale spends and Deactivate closes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace StandIns
{
    public class FreedomPayStandIn : IStandIn
    {
        public string Name => "freedompay";
        public int DefaultPort => 1011;

        private const string CardPan = "411111******1111";
        private const string GiftPan = "600649******7890";

        private sealed class Txn
        {
            public string RequestId, Type, Reference, Token, Decision;
            public decimal Amount, Remaining;
            public bool Voided;
        }

        private readonly object gate = new object();
        private readonly List<Txn> journal = new List<Txn>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private decimal? giftBalance;
        private int sequence;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Answer(context), cancellationToken);

        private void Answer(HttpListenerContext context)
        {
            XElement reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                var request = XDocument.Parse(body).Root;
                lock (gate)
                {
                    reply = Handle(request);
                }
            }
            catch (Exception e)
            {
                reply = Response("E", 102, "Malformed request: " + e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.ContentType = "application/xml";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private XElement Handle(XElement request)
        {
            string Field(string name) => (string)request.Element(name) ?? string.Empty;
            var type = Field("RequestType");
            decimal.TryParse(Field("ChargeAmount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount);
            var reference = Field("MerchantReferenceCode");
            var originalId = Field("RequestId");
            var gift = Field("CardType") == "gc";
            if (string.IsNullOrEmpty(Field("StoreId")) || string.IsNullOrEmpty(Field("TerminalId")))
            {
                return Response("E", 102, "StoreId and TerminalId are required");
            }
            switch (type)
            {
                case "Activate":
                case "Reload":
                case "Inquiry":
                case "Deactivate":
                    return GiftCard(type, amount);
                case "Cancel":
                    var cancelled = journal.LastOrDefault(t => t.Reference == reference && !t.Voided);
                    if (cancelled != null)
                    {
                        cancelled.Voided = true;
                    }
                    return Approved(new Txn { Type = type, Reference = reference, Amount = cancelled?.Amount ?? amount }, cancelled == null ? "Nothing to cancel" : "Cancelled");
                case "Void":
                case "Capture":
                case "Refund" when string.IsNullOrEmpty(Field("CardNumber")):
                case "Auth" when !string.IsNullOrEmpty(originalId):
                    return Referenced(type, originalId, amount, reference);
            }
            if (type != "Sale" && type != "Refund" && type != "Auth")
            {
                return Response("E", 102, "Unsupported RequestType " + type);
            }
            if (amount <= 0 && !(type == "Auth" && Field("TokenType") != string.Empty))
            {
                return Response("E", 102, "ChargeAmount must be above zero");
            }
            var txn = new Txn { Type = type, Amount = amount, Remaining = amount, Reference = reference };
            if (Field("CardType") == "token")
            {
                if (!tokens.Contains(Field("CardNumber")))
                {
                    return Declined(txn, "Unknown token");
                }
                txn.Token = Field("CardNumber");
                return Approved(txn, "Approved", entryMode: "keyed");
            }
            if (gift)
            {
                if (giftBalance == null || giftBalance < amount)
                {
                    return Declined(txn, giftBalance == null ? "Gift card not active" : "Insufficient balance");
                }
                giftBalance -= amount;
                return Approved(txn, "Approved", entryMode: "swiped", cardType: "gc");
            }
            var cents = (int)(amount * 100) % 100;
            if (cents == 51)
            {
                return Declined(txn, "Declined by issuer");
            }
            if (cents == 11)
            {
                var code = Field("VerbalAuthCode");
                if (string.IsNullOrEmpty(code))
                {
                    return Response("R", 3139, "Voice authorization required", txn.Reference);
                }
                return Approved(txn, "Approved by voice authorization", approval: code);
            }
            if (cents == 75)
            {
                return Approved(txn, "Approved", cashback: Math.Round(amount / 4, 2, MidpointRounding.AwayFromZero));
            }
            if (Field("AllowPartial") == "Y" && amount > 1000m)
            {
                txn.Amount = txn.Remaining = 1000m;
                return Approved(txn, "Partially approved", decision: "B");
            }
            if (Field("TokenType") != string.Empty)
            {
                txn.Token = "TOK" + (sequence + 1).ToString("D12");
                tokens.Add(txn.Token);
            }
            return Approved(txn, "Approved", signature: amount > 500m, entryMode: amount > 50m ? "icc" : "ricc");
        }

        private XElement Referenced(string type, string originalId, decimal amount, string reference)
        {
            var original = journal.FirstOrDefault(t => t.RequestId == originalId && t.Decision != "C");
            var txn = new Txn { Type = type, Amount = amount, Reference = reference };
            if (original == null || original.Voided)
            {
                return Declined(txn, original == null ? "Original transaction not found" : "Original transaction already voided");
            }
            switch (type)
            {
                case "Void":
                    original.Voided = true;
                    txn.Amount = original.Amount;
                    return Approved(txn, "Voided");
                case "Refund":
                    if (amount > original.Remaining)
                    {
                        return Declined(txn, "Refund exceeds the original amount");
                    }
                    original.Remaining -= amount;
                    return Approved(txn, "Refunded");
                case "Capture":
                    if (original.Type != "Auth" || amount > original.Amount)
                    {
                        return Declined(txn, "Capture exceeds the authorized amount");
                    }
                    original.Voided = true;
                    return Approved(txn, "Captured");
                default:
                    if (original.Type != "Auth")
                    {
                        return Declined(txn, "Not an authorization");
                    }
                    original.Amount = original.Remaining = amount;
                    txn.RequestId = original.RequestId;
                    return Approved(txn, "Authorization updated", keep: true);
            }
        }

        private XElement GiftCard(string type, decimal amount)
        {
            var txn = new Txn { Type = type, Amount = amount };
            switch (type)
            {
                case "Activate":
                    if (giftBalance != null)
                    {
                        return Declined(txn, "Gift card already active", balance: giftBalance);
                    }
                    giftBalance = amount;
                    break;
                case "Reload":
                    if (giftBalance == null)
                    {
                        return Declined(txn, "Gift card not active");
                    }
                    giftBalance += amount;
                    break;
                case "Inquiry":
                    if (giftBalance == null)
                    {
                        return Declined(txn, "Gift card not active");
                    }
                    txn.Amount = 0;
                    break;
                case "Deactivate":
                    if (giftBalance == null)
                    {
                        return Declined(txn, "Gift card not active");
                    }
                    txn.Amount = giftBalance.Value;
                    giftBalance = null;
                    return Approved(txn, "Deactivated", entryMode: "swiped", cardType: "gc", balance: 0);
            }
            return Approved(txn, "Approved", entryMode: "swiped", cardType: "gc", balance: giftBalance);
        }

        private XElement Approved(Txn txn, string message, string decision = "A", string approval = null, bool signature = false,
            string entryMode = "icc", string cardType = "credit", decimal? balance = null, bool keep = false, decimal? cashback = null)
        {
            if (!keep)
            {
                txn.RequestId = "FP" + (++sequence).ToString("D10");
            }
            txn.Decision = decision;
            journal.Add(txn);
            // Every approval reports this one fixed masked number, the VISA or GIFT brand and USD,
            // whatever card is presented; a live payment client reports the card, brand and
            // currency of the actual transaction.
            var pan = cardType == "gc" ? GiftPan : CardPan;
            var response = Response(decision, 100, message, txn.Reference, txn.RequestId);
            // The approval code comes from this client's own counter rather than from an issuer,
            // as a live authorisation's would: sequence times 7919, keeping the last six digits.
            // For example, sequence 3 gives 23757, written as 023757. A VerbalAuthCode, when one
            // was given, is used instead.
            response.Add(new XElement("TransactionId", txn.RequestId),
                new XElement("ApprovedAmount", txn.Amount.ToString("0.00", CultureInfo.InvariantCulture)),
                new XElement("ApprovalCode", approval ?? (sequence * 7919 % 1000000).ToString("D6")),
                new XElement("MaskedCardNumber", pan),
                new XElement("CardType", cardType == "gc" ? "credit" : txn.Token != null && entryMode == "keyed" ? "token" : cardType),
                new XElement("EntryMode", entryMode),
                new XElement("Brand", cardType == "gc" ? "GIFT" : "VISA"),
                new XElement("SignatureRequired", signature ? "true" : "false"),
                new XElement("Currency", "USD"),
                new XElement("ReceiptText", string.Join("\n", "FREEDOMPAY", txn.Type.ToUpperInvariant(), pan,
                    "AMOUNT USD " + txn.Amount.ToString("0.00", CultureInfo.InvariantCulture), message.ToUpperInvariant())));
            if (txn.Token != null)
            {
                response.Add(new XElement("Token", txn.Token));
            }
            if (balance != null)
            {
                response.Add(new XElement("AccountBalance", balance.Value.ToString("0.00", CultureInfo.InvariantCulture)));
            }
            if (cashback != null)
            {
                response.Add(new XElement("CashBackAmount", cashback.Value.ToString("0.00", CultureInfo.InvariantCulture)));
            }
            return response;
        }

        private XElement Declined(Txn txn, string message, decimal? balance = null)
        {
            txn.RequestId = "FP" + (++sequence).ToString("D10");
            txn.Decision = "C";
            journal.Add(txn);
            var response = Response("C", 102, message, txn.Reference, txn.RequestId);
            response.Add(new XElement("ApprovedAmount", "0"), new XElement("MaskedCardNumber", CardPan), new XElement("EntryMode", "icc"),
                new XElement("ReceiptText", string.Join("\n", "FREEDOMPAY", txn.Type.ToUpperInvariant(), CardPan,
                    "AMOUNT USD " + txn.Amount.ToString("0.00", CultureInfo.InvariantCulture), "DECLINED", message.ToUpperInvariant())));
            if (balance != null)
            {
                response.Add(new XElement("AccountBalance", balance.Value.ToString("0.00", CultureInfo.InvariantCulture)));
            }
            return response;
        }

        private static XElement Response(string decision, int errorCode, string message, string reference = null, string requestId = null) =>
            new XElement("POSResponse",
                new XElement("RequestGuid", Guid.NewGuid().ToString()),
                new XElement("RequestId", requestId ?? string.Empty),
                new XElement("MerchantReferenceCode", reference ?? string.Empty),
                new XElement("Decision", decision),
                new XElement("ErrorCode", errorCode),
                new XElement("Message", message));
    }
}

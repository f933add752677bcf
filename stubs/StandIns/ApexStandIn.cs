// Stand-in for the Apex ECR web interface (part 032): its SOAP 1.1 service (basic http binding,
// data contracts in http://schemas.datacontract.org/2004/07/) on 127.0.0.1. Answers are computed
// from the request: a sale or refund approves the amount sent (cents .51 declined), a void reverses
// the sale with the invoice number it names, an enquiry by reference returns the transaction kept
// under that reference, the summary report totals the open batch and the settlement closes it (a
// settlement of an empty batch is a failed call).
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
    /// <summary>
    /// Reads each request body as a SOAP envelope: the first element under Body names the operation
    /// and its first child is the request, whose fields Get finds by local name alone, whatever
    /// their namespace. Answer holds one lock over the open batch, the reference index, the
    /// sequence and the batch number, and wraps each answer as ordinally sorted fields inside an
    /// operation Result and Response element. Sales, refunds and voids all pass through
    /// Transaction, which draws invoice, STAN and RRN from one counter and keeps only approved ones
    /// in the batch. Malformed XML or a missing Body answers a SOAP fault with status 500.
    /// </summary>
    public class ApexStandIn : IStandIn
    {
        public string Name => "apex";
        public int DefaultPort => 6610;

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly XNamespace Dc = "http://schemas.datacontract.org/2004/07/";

        private sealed class Txn
        {
            public string Reference, Invoice, Rrn, AuthCode, Name, Currency;
            public decimal Amount;
            public bool Voided;
            public SortedDictionary<string, string> Fields;
        }

        private readonly object gate = new object();
        private readonly List<Txn> batch = new List<Txn>();
        private readonly Dictionary<string, Txn> byReference = new Dictionary<string, Txn>();
        private int sequence;
        private int batchNumber = 1;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Serve(context), cancellationToken);

        private void Serve(HttpListenerContext context)
        {
            string text;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            int status = 200;
            XElement reply;
            try
            {
                var operation = XDocument.Parse(text).Root.Element(Soap + "Body").Elements().First();
                reply = Answer(operation.Name.LocalName, operation.Elements().FirstOrDefault() ?? new XElement("webReq"));
            }
            catch (Exception ex) when (ex is System.Xml.XmlException || ex is InvalidOperationException || ex is NullReferenceException)
            {
                status = 500;
                reply = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", ex.Message));
            }
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", reply));
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Get(XElement request, params string[] path)
        {
            XElement e = request;
            foreach (var name in path)
                e = e?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return e?.Value;
        }

        private XElement Answer(string operation, XElement request)
        {
            lock (gate)
            {
                switch (operation)
                {
                    case "Sale":
                    case "Refund":
                        return Wrap(operation, Transaction(operation, request).Fields);
                    case "Void":
                    {
                        string invoice = Get(request, "OrigInvoiceNumber");
                        var original = batch.FirstOrDefault(t => t.Invoice == invoice && t.Name == "SALE" && !t.Voided);
                        if (original == null)
                            return Wrap(operation, Failed("Original transaction not found"));
                        original.Voided = true;
                        var voided = Transaction(operation, request, original.Amount, original.Currency);
                        return Wrap(operation, voided.Fields);
                    }
                    case "EnquiryByRef":
                    {
                        string reference = Get(request, "Printer", "ReferenceNumber");
                        return Wrap(operation, byReference.TryGetValue(reference ?? "", out var txn) ? txn.Fields : Failed("Transaction not found"));
                    }
                    case "SummaryReport":
                    case "SettlementWithTotals":
                    {
                        if (operation == "SettlementWithTotals" && batch.Count == 0)
                            return Wrap(operation, Failed("No transactions to settle"));
                        var fields = new SortedDictionary<string, string>(StringComparer.Ordinal)
                        {
                            ["BatchTotals"] = Totals(Get(request, "Config", "Tid"), Get(request, "Config", "Mid")),
                            ["PosBatchNumber"] = batchNumber.ToString("000000", CultureInfo.InvariantCulture),
                            ["PosRespCode"] = "00",
                            ["PosRespStatus"] = "0",
                            ["PosRespText"] = operation == "SummaryReport" ? "SUMMARY" : "SETTLED",
                            ["PosTxnName"] = operation == "SummaryReport" ? "SUMMARY" : "SETTLEMENT",
                            ["WebResponseErrorDesc"] = "",
                            ["WebResponseStatus"] = "Success"
                        };
                        if (operation == "SettlementWithTotals")
                        {
                            batch.Clear();
                            batchNumber++;
                        }
                        return Wrap(operation, fields);
                    }
                    default:
                        return Wrap(operation, Failed("Operation not served: " + operation));
                }
            }
        }

        private Txn Transaction(string operation, XElement request, decimal? amount = null, string currency = null)
        {
            int n = ++sequence;
            decimal value = amount ?? decimal.Parse(Get(request, "EcrAmount") ?? "0", CultureInfo.InvariantCulture);
            currency ??= Get(request, "Config", "EcrCurrencyCode") ?? "978";
            bool declined = value <= 0 || (long)(value * 100) % 100 == 51;
            string name = operation == "Sale" ? "SALE" : operation == "Refund" ? "REFUND" : "VOID";
            var now = DateTime.Now;
            var txn = new Txn
            {
                Reference = Get(request, "Printer", "ReferenceNumber"),
                Invoice = n.ToString("000000", CultureInfo.InvariantCulture),
                Rrn = "4" + n.ToString("00000000000", CultureInfo.InvariantCulture),
                AuthCode = declined ? "" : ((long)(value * 100) * 31 % 1000000).ToString("000000", CultureInfo.InvariantCulture),
                Name = name,
                Currency = currency,
                Amount = value
            };
            string text = declined ? "DECLINED" : "APPROVED";
            txn.Fields = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["PosAmount"] = value.ToString("0.00", CultureInfo.InvariantCulture),
                ["PosAuthCode"] = txn.AuthCode,
                ["PosBatchNumber"] = batchNumber.ToString("000000", CultureInfo.InvariantCulture),
                ["PosCVMId"] = "1",
                ["PosCardEntryModeId"] = "5",
                ["PosCurrencyCode"] = currency,
                ["PosDate"] = now.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                ["PosDccIndicatorId"] = "0",
                ["PosInvoiceNumber"] = txn.Invoice,
                ["PosIssuerName"] = "VISA",
                ["PosPan"] = "476173******0119",
                ["PosRRN"] = txn.Rrn,
                ["PosReceipt"] = $"{name}\nAMOUNT {value.ToString("0.00", CultureInfo.InvariantCulture)}\nINVOICE {txn.Invoice}\n{text} {txn.AuthCode}",
                ["PosRespCode"] = declined ? "05" : "00",
                ["PosRespStatus"] = declined ? "1" : "0",
                ["PosRespText"] = text,
                ["PosStan"] = n.ToString("000000", CultureInfo.InvariantCulture),
                ["PosTime"] = now.ToString("HHmmss", CultureInfo.InvariantCulture),
                ["PosTxnName"] = name,
                ["WebResponseErrorDesc"] = "",
                ["WebResponseStatus"] = "Success"
            };
            if (!declined)
                batch.Add(txn);
            if (!string.IsNullOrEmpty(txn.Reference))
                byReference[txn.Reference] = txn;
            return txn;
        }

        private static SortedDictionary<string, string> Failed(string reason) => new SortedDictionary<string, string>(StringComparer.Ordinal)
        {
            ["PosRespCode"] = "NT",
            ["PosRespStatus"] = "2",
            ["PosRespText"] = reason,
            ["WebResponseErrorDesc"] = reason,
            ["WebResponseStatus"] = "Faild"
        };

        private string Totals(string tid, string mid)
        {
            JsonObject Info(IEnumerable<Txn> txns) => new JsonObject { ["Count"] = txns.Count(), ["Amount"] = txns.Sum(t => t.Amount) };
            var sales = batch.Where(t => t.Name == "SALE").ToList();
            var grand = new JsonObject
            {
                ["issuerName"] = "VISA",
                ["Sale"] = Info(sales),
                ["VoidSale"] = Info(sales.Where(t => t.Voided)),
                ["Refund"] = Info(batch.Where(t => t.Name == "REFUND")),
                ["VoidRefund"] = Info(Array.Empty<Txn>()),
                ["Grand"] = Info(sales.Where(t => !t.Voided))
            };
            var detail = new JsonObject
            {
                ["CurrSymbol"] = "EUR",
                ["Tid"] = tid,
                ["Mid"] = mid,
                ["BatchId"] = batchNumber.ToString(CultureInfo.InvariantCulture),
                ["BatchNum"] = batchNumber.ToString("000000", CultureInfo.InvariantCulture),
                ["AcquirerName"] = "ACQUIRER",
                ["grandTotal"] = grand,
                ["issuerTotals"] = new JsonArray { grand.DeepClone() }
            };
            return new JsonObject { ["batches"] = new JsonArray { detail.DeepClone() }, ["grand"] = detail }.ToJsonString();
        }

        private static XElement Wrap(string operation, IDictionary<string, string> fields)
        {
            var result = new XElement(Tempuri + operation + "Result",
                new XAttribute(XNamespace.Xmlns + "a", Dc),
                fields.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => new XElement(Dc + f.Key, f.Value)));
            return new XElement(Tempuri + operation + "Response", result);
        }
    }
}

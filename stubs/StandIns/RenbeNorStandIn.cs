// Stand-in for the RenbeNor payment terminal (045): IFSF/ARTS style XML over TCP, each message
// framed by a 4-byte big-endian length. On `port` it takes card service requests (CardPayment,
// PaymentRefund, RepeatLastMessage) and service requests (ReconciliationWithClosure); on
// `port + 1000` it is the message server the POS connects to, over which it sends the device
// requests of a transaction (cashier display, cashier input, receipts) and waits for the answers.
// Everything is computed from the request: amounts ending in ,13 are declined; from 500,00 the
// cashier must confirm the signature; amounts ending in ,77 need the card's last four digits
// typed in; a refund naming an original transaction voids it once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace StandIns
{
    public class RenbeNorStandIn : IStandIn
    {
        private static readonly XNamespace Ns = "http://www.nrf-arts.org/IXRetail/namespace";

        public string Name => "renbenor";

        public int DefaultPort => 8900;

        private class Booked
        {
            public string RequestId;
            public string RequestType;
            public decimal Amount;
            public string Currency;
            public bool Approved;
            public bool Voided;
            public XElement Response;
        }

        private readonly object _sync = new object();
        private readonly List<Booked> _day = new List<Booked>();
        private Booked _last;
        private MessageClient _messageClient;

        private class MessageClient
        {
            public NetworkStream Stream;
            public Channel<XElement> Incoming = Channel.CreateUnbounded<XElement>();
        }

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var cards = new TcpListener(IPAddress.Loopback, port);
            var messages = new TcpListener(IPAddress.Loopback, port + 1000);
            cards.Start();
            messages.Start();
            using var registration = cancellationToken.Register(() => { cards.Stop(); messages.Stop(); });
            await Task.WhenAll(AcceptMessageClients(messages, cancellationToken), AcceptCardClients(cards, cancellationToken));
        }

        private async Task AcceptMessageClients(TcpListener listener, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(cancellationToken); }
                catch { return; }
                var messageClient = new MessageClient { Stream = client.GetStream() };
                lock (_sync) _messageClient = messageClient;
                _ = Task.Run(async () =>
                {
                    try
                    {
                        while (true)
                        {
                            var xml = await ReadFrame(messageClient.Stream, cancellationToken);
                            if (xml == null) break;
                            await messageClient.Incoming.Writer.WriteAsync(XElement.Parse(xml), cancellationToken);
                        }
                    }
                    catch { }
                    finally
                    {
                        messageClient.Incoming.Writer.TryComplete();
                        lock (_sync) if (_messageClient == messageClient) _messageClient = null;
                        client.Dispose();
                    }
                });
            }
        }

        private async Task AcceptCardClients(TcpListener listener, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(cancellationToken); }
                catch { return; }
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        try
                        {
                            var stream = client.GetStream();
                            var xml = await ReadFrame(stream, cancellationToken);
                            if (xml == null) return;
                            var request = XElement.Parse(xml);
                            var response = request.Name.LocalName == "ServiceRequest"
                                ? Reconcile(request)
                                : await CardService(request, cancellationToken);
                            await WriteFrame(stream, response.ToString(SaveOptions.DisableFormatting), cancellationToken);
                        }
                        catch (Exception ex) when (!(ex is OperationCanceledException))
                        {
                            Console.Error.WriteLine($"renbenor: {ex.Message}");
                        }
                    }
                });
            }
        }

        private async Task<XElement> CardService(XElement request, CancellationToken cancellationToken)
        {
            var requestType = (string)request.Attribute("RequestType");
            var requestId = (string)request.Attribute("RequestID");
            var response = new XElement(Ns + "CardServiceResponse",
                new XAttribute("RequestType", requestType ?? ""),
                new XAttribute("RequestID", requestId ?? ""),
                new XAttribute("WorkstationID", (string)request.Attribute("WorkstationID") ?? ""));

            if (requestType == "RepeatLastMessage")
            {
                Booked last;
                lock (_sync) last = _last;
                if (last == null)
                {
                    response.Add(new XAttribute("OverallResult", "Failure"));
                    return response;
                }
                response.Add(new XAttribute("OverallResult", (string)last.Response.Attribute("OverallResult")));
                response.Add(last.Response.Elements());
                response.Add(new XElement(Ns + "OriginalHeader", new XAttribute("RequestID", last.RequestId), new XAttribute("RequestType", last.RequestType)));
                return response;
            }
            if (requestType != "CardPayment" && requestType != "PaymentRefund")
            {
                response.Add(new XAttribute("OverallResult", "Failure"));
                return response;
            }

            var total = request.Element(Ns + "TotalAmount");
            var amount = decimal.Parse((string)total ?? "0", CultureInfo.InvariantCulture);
            var currency = (string)total?.Attribute("Currency") ?? "NOK";
            var cashback = (string)total?.Attribute("CashBackAmount");
            var cents = (int)(amount * 100 % 100);
            var client = await WaitForMessageClient(cancellationToken);

            await Device(client, "Output", "CashierDisplay", null, null, new[] { $"{amount.ToString("0.00", CultureInfo.InvariantCulture)} {currency}", requestType == "CardPayment" ? "Insert card" : "Refund: insert card" }, cancellationToken);

            Booked original = null;
            var originalId = (string)request.Element(Ns + "OriginalTransaction")?.Attribute("RequestID");
            bool approved = amount > 0 && cents != 13;
            if (originalId != null)
            {
                lock (_sync) original = _day.FirstOrDefault(b => b.RequestId == originalId && b.Approved && b.RequestType == "CardPayment");
                approved = approved && original != null && !original.Voided;
            }

            var last4 = (Math.Abs((requestId ?? "").GetHashCode()) % 10000).ToString("D4");
            var cvm = "ENCYPHER_PIN_ONLINE";
            if (approved && cents == 77)
            {
                var typed = await Device(client, "Input", "CashierDisplay", "CashierKeyboard", "GetChar", new[] { "Key in the last four digits of the card" }, cancellationToken);
                approved = typed != null && typed.Length == 4 && typed.All(char.IsDigit);
                if (approved) last4 = typed;
            }
            if (approved && amount >= 500m)
            {
                var answer = await Device(client, "Input", "CashierDisplay", "CashierKeyboard", "GetConfirmation", new[] { "Signature OK?" }, cancellationToken);
                approved = answer == "Y";
                cvm = "SIGNATURE";
            }

            var approval = approved ? (Math.Abs(((requestId ?? "") + amount).GetHashCode()) % 1000000).ToString("D6") : "";
            var receipt = new[] { requestType == "CardPayment" ? "PURCHASE" : "REFUND", $"************{last4}", $"{currency} {amount.ToString("0.00", CultureInfo.InvariantCulture)}", approved ? $"APPROVED {approval}" : "DECLINED" };
            await Device(client, "Output", "PrinterReceipt", null, null, receipt.Append("MERCHANT COPY").ToArray(), cancellationToken, "MERCHANT_RECEIPT");
            await Device(client, "Output", "PrinterReceipt", null, null, receipt.Append("CUSTOMER COPY").ToArray(), cancellationToken, "CUSTOMER_RECEIPT");

            var totalAmount = new XElement(Ns + "TotalAmount", new XAttribute("Currency", currency), amount.ToString("0.00", CultureInfo.InvariantCulture));
            if (cashback != null) totalAmount.Add(new XAttribute("CashBackAmount", cashback));
            response.Add(new XAttribute("OverallResult", approved ? "Success" : "Failure"));
            response.Add(new XElement(Ns + "Tender", totalAmount,
                new XElement(Ns + "Authorisation",
                    new XAttribute("ActionCode", approved ? "000" : "100"),
                    new XAttribute("ApprovalCode", approval),
                    new XAttribute("PANprint", "************" + last4),
                    new XAttribute("ExpiryDate", "1228"),
                    new XAttribute("CardCircuit", "VISA"),
                    new XAttribute("TimeStamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
                    new XAttribute("VerificationMethod", cvm))));

            lock (_sync)
            {
                if (approved && original != null) original.Voided = true;
                _last = new Booked { RequestId = requestId, RequestType = requestType, Amount = amount, Currency = currency, Approved = approved, Response = response };
                _day.Add(_last);
            }
            return response;
        }

        /// <summary>Totals per request type and currency of the approved transactions since the last closure.</summary>
        private XElement Reconcile(XElement request)
        {
            List<Booked> day;
            lock (_sync)
            {
                day = _day.Where(b => b.Approved).ToList();
                _day.Clear();
            }
            var response = new XElement(Ns + "ServiceResponse",
                new XAttribute("RequestType", (string)request.Attribute("RequestType") ?? ""),
                new XAttribute("RequestID", (string)request.Attribute("RequestID") ?? ""),
                new XAttribute("WorkstationID", (string)request.Attribute("WorkstationID") ?? ""),
                new XAttribute("OverallResult", day.Count == 0 ? "Failure" : "Success"));
            if (day.Count > 0)
            {
                response.Add(new XElement(Ns + "Reconciliation",
                    day.GroupBy(b => (b.RequestType, b.Currency)).Select(g => new XElement(Ns + "TotalAmount",
                        new XAttribute("NumberPayments", g.Count()),
                        new XAttribute("PaymentType", g.Key.RequestType),
                        new XAttribute("Currency", g.Key.Currency),
                        g.Sum(b => b.Amount).ToString("0.00", CultureInfo.CurrentCulture)))));
            }
            return response;
        }

        private async Task<MessageClient> WaitForMessageClient(CancellationToken cancellationToken)
        {
            // The POS opens its message connection beside the request: give it a moment to arrive.
            await Task.Delay(100, cancellationToken);
            for (int i = 0; i < 60; i++)
            {
                lock (_sync) if (_messageClient != null) return _messageClient;
                await Task.Delay(50, cancellationToken);
            }
            return null;
        }

        /// <summary>Sends a device request and returns the POS's input string (null without a message client).</summary>
        private async Task<string> Device(MessageClient client, string type, string outTarget, string inTarget, string command, string[] lines, CancellationToken cancellationToken, string metaData = null)
        {
            if (client == null)
                return null;
            var id = Guid.NewGuid().ToString("N").Substring(0, 8);
            var request = new XElement(Ns + "DeviceRequest",
                new XAttribute("RequestType", type),
                new XAttribute("RequestID", id),
                new XAttribute("ApplicationSender", "RenbeNorPED"),
                new XElement(Ns + "Output", new XAttribute("OutDeviceTarget", outTarget), lines.Select(l => new XElement(Ns + "TextLine", l))));
            if (inTarget != null)
                request.Add(new XElement(Ns + "Input", new XAttribute("InDeviceTarget", inTarget), new XElement(Ns + "Command", command)));
            if (metaData != null)
                request.Add(new XElement(Ns + "MetaData", new XAttribute("MetaDataType", metaData)));
            try
            {
                await WriteFrame(client.Stream, request.ToString(SaveOptions.DisableFormatting), cancellationToken);
            }
            catch (IOException)
            {
                return null;
            }
            using var wait = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            wait.CancelAfter(TimeSpan.FromSeconds(30));
            try
            {
                while (true)
                {
                    var reply = await client.Incoming.Reader.ReadAsync(wait.Token);
                    if ((string)reply.Attribute("RequestID") == id)
                        return (string)reply.Descendants(Ns + "InString").FirstOrDefault();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task WriteFrame(Stream stream, string xml, CancellationToken cancellationToken)
        {
            var body = Encoding.UTF8.GetBytes(xml);
            var frame = new byte[4 + body.Length];
            frame[0] = (byte)(body.Length >> 24);
            frame[1] = (byte)(body.Length >> 16);
            frame[2] = (byte)(body.Length >> 8);
            frame[3] = (byte)body.Length;
            body.CopyTo(frame, 4);
            await stream.WriteAsync(frame, cancellationToken);
        }

        private static async Task<string> ReadFrame(Stream stream, CancellationToken cancellationToken)
        {
            var header = new byte[4];
            if (!await ReadExactly(stream, header, cancellationToken)) return null;
            var body = new byte[(header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3]];
            if (!await ReadExactly(stream, body, cancellationToken)) return null;
            return Encoding.UTF8.GetString(body);
        }

        private static async Task<bool> ReadExactly(Stream stream, byte[] buffer, CancellationToken cancellationToken)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = await stream.ReadAsync(buffer.AsMemory(read), cancellationToken);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }
    }
}

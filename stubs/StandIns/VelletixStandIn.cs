// Stand-in for the Velletix local integration service (part 042, ZalnoNex client): SOAP 1.2 with
// WS-Addressing 1.0 over plain http on 127.0.0.1, root path. Answers are computed from the request:
// the status is 10 (logged off) until a log on with a department id and credentials that are not
// empty, a log off sets it back, a started transaction gets a new Guid, and the stored-transaction
// list is empty. Operations it does not act out are answered with a SOAP fault naming them.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace StandIns
{
    public class VelletixStandIn : IStandIn
    {
        public string Name => "velletix";
        public int DefaultPort => 8001;

        private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace Svc = "http://velletix.com/axept/terminal/integration";
        private static readonly XNamespace Dc = "http://velletix.com/valdavex/terminal/integration";
        private const string ActionPrefix = "http://velletix.com/axept/terminal/integration/IStandardIntegrationService/";

        private readonly object gate = new object();
        private bool loggedOn;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            using var registration = cancellationToken.Register(() => listener.Stop());
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(() => Serve(context));
                }
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(HttpListenerContext context)
        {
            string text;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            var request = XDocument.Parse(text).Root;
            var header = request.Element(Soap + "Header");
            string action = header?.Element(Wsa + "Action")?.Value ?? string.Empty;
            string messageId = header?.Element(Wsa + "MessageID")?.Value;
            string op = action.StartsWith(ActionPrefix) ? action.Substring(ActionPrefix.Length) : action;
            var body = request.Element(Soap + "Body")?.Elements().FirstOrDefault();

            int status = 200;
            string replyAction = ActionPrefix + op + "Response";
            XElement reply;
            try
            {
                reply = new XElement(Svc + (op + "Response"), Answer(op, body));
            }
            catch (InvalidOperationException ex)
            {
                status = 500;
                replyAction = "http://www.w3.org/2005/08/addressing/soap/fault";
                reply = new XElement(Soap + "Fault",
                    new XElement(Soap + "Code", new XElement(Soap + "Value", "s:Sender")),
                    new XElement(Soap + "Reason", new XElement(Soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en-GB"), ex.Message)));
            }

            var replyHeader = new XElement(Soap + "Header",
                new XElement(Wsa + "Action", new XAttribute(Soap + "mustUnderstand", "1"), replyAction));
            if (messageId != null)
                replyHeader.Add(new XElement(Wsa + "RelatesTo", messageId));
            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "a", Wsa),
                replyHeader, new XElement(Soap + "Body", reply));
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        private object Answer(string op, XElement body)
        {
            lock (gate)
            {
                switch (op)
                {
                    case "RetrieveStatus":
                        return new XElement(Svc + "RetrieveStatusResult", loggedOn ? 1 : 10);
                    case "PerformLogOn":
                        var details = body?.Elements().FirstOrDefault();
                        string id = details?.Element(Dc + "LogOnId")?.Value;
                        string password = details?.Element(Dc + "LogOnPassword")?.Value;
                        string department = details?.Element(Dc + "MerchantDepartmentId")?.Value;
                        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password) || !int.TryParse(department, out int dep) || dep <= 0)
                            throw new InvalidOperationException("Log on refused: department id and credentials are required");
                        loggedOn = true;
                        return null;
                    case "PerformLogOff":
                        loggedOn = false;
                        return null;
                    case "StartTransaction":
                        if (!loggedOn)
                            throw new InvalidOperationException("Not logged on");
                        return new XElement(Svc + "StartTransactionResult", Guid.NewGuid());
                    case "RetrieveTransactionStorageManagers":
                        return new XElement(Svc + "RetrieveTransactionStorageManagersResult");
                    default:
                        throw new InvalidOperationException($"Operation {op} is not served by this stand-in");
                }
            }
        }
    }
}

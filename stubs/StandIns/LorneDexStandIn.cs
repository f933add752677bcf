// Stand-in for the LorneDex payment service (part 040): TCP on 127.0.0.1, one connection per job. The
// plugin sends STX "customer;store;pos;staff;terminal;<op>;..." ETX; the service answers one framed
// ';'-separated record in a single write and the plugin acknowledges it with STX "ACK" ETX.
//   op 46 sale <amount in cents>: approved ("0"), or refused ("1;DENEGADA") when the cents end in 51;
//   op 2 refund <amount> ... <original EFT id at field 12>: of a sale it knows, up to what is left;
//   op 11 / 12 void of a sale / of a refund <amount;numOpCo;EFT id>;
//   op 42 the last operation again;
//   op 21-23 X report and 31-33 Z report (customer / store / POS): counts and amounts by bank since
//   the last Z, which the Z closes.
// Transaction record: 0 result, 1 text, 2 ticket, 3 numOpCo, 4 date, 5 type (VENTA, DEVOLUCION,
// ANUL.VENTA, ANUL.DEVOL), 6 amount in cents (negative for money back), 7 currency, 8 AID, 9 label,
// 11 PAN, 12 issuer, 13 cardholder, 15 issuer id, 19 merchant, 20 terminal, 22 bank, 23 ARC, 24 EFT id,
// 25 authorisation code, 28 verification (1 offline PIN).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class LorneDexStandIn : IStandIn
    {
        private const char STX = '\u0002';
        private const char ETX = '\u0003';

        public string Name => "lornedex";
        public int DefaultPort => 8890;

        private sealed class Operation
        {
            public string EftId, NumOpCo, Ticket, Type, Pan, Auth;
            public long Amount, Refunded;
            public bool Voided, InBatch = true;
            public string[] Record;
        }

        private readonly List<Operation> operations = new List<Operation>();
        private string[] lastRecord;
        private int counter;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using (cancellationToken.Register(() => listener.Stop()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    _ = Task.Run(() => Serve(client, cancellationToken));
                }
            }
        }

        private async Task Serve(TcpClient client, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buffer = new byte[4096];
                var pending = new StringBuilder();
                while (!cancellationToken.IsCancellationRequested)
                {
                    int read;
                    try
                    {
                        read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    if (read == 0) return;
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    var text = pending.ToString();
                    var start = text.IndexOf(STX);
                    var end = start < 0 ? -1 : text.IndexOf(ETX, start);
                    if (end < 0) continue;
                    pending.Remove(0, end + 1);
                    var message = text.Substring(start + 1, end - start - 1);
                    if (message == "ACK" || message == "ACK_DCC") continue;
                    string reply;
                    lock (operations)
                    {
                        reply = Answer(message.Split(';'));
                    }
                    var bytes = Encoding.ASCII.GetBytes(STX + reply + ETX);
                    await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                }
            }
        }

        private static string Field(string[] f, int i) => i < f.Length ? f[i] : "";

        private string Answer(string[] request)
        {
            if (request.Length < 6) return "9;MENSAJE INCORRECTO";
            var op = Field(request, 5);
            long.TryParse(Field(request, 6), NumberStyles.Integer, CultureInfo.InvariantCulture, out var amount);
            switch (op)
            {
                case "46":
                    if (amount <= 0) return "9;IMPORTE INCORRECTO";
                    if (amount % 100 == 51) return "1;DENEGADA";
                    return Record(New("VENTA", amount, null));
                case "2":
                {
                    var original = operations.FirstOrDefault(o => o.EftId == Field(request, 12) && o.Type == "VENTA");
                    if (original == null) return "9;OPERACION ORIGINAL NO ENCONTRADA";
                    if (original.Voided || amount <= 0 || amount > original.Amount - original.Refunded) return "7;IMPORTE SUPERIOR AL ORIGINAL";
                    original.Refunded += amount;
                    return Record(New("DEVOLUCION", amount, original));
                }
                case "11":
                case "12":
                {
                    var type = op == "11" ? "VENTA" : "DEVOLUCION";
                    var original = operations.FirstOrDefault(o => o.EftId == Field(request, 8) && o.NumOpCo == Field(request, 7) && o.Type == type);
                    if (original == null) return "9;OPERACION ORIGINAL NO ENCONTRADA";
                    if (original.Voided || original.Refunded > 0 || original.Amount != amount) return "8;ANULACION NO PERMITIDA";
                    original.Voided = true;
                    return Record(New(op == "11" ? "ANUL.VENTA" : "ANUL.DEVOL", amount, original));
                }
                case "42":
                    return lastRecord == null ? "9;SIN OPERACIONES" : string.Join(";", lastRecord);
                case "21":
                case "22":
                case "23":
                    return Totals(op, false);
                case "31":
                case "32":
                case "33":
                    return Totals(op, true);
                default:
                    return "9;OPERACION NO SOPORTADA";
            }
        }

        private Operation New(string type, long amount, Operation original)
        {
            var n = Interlocked.Increment(ref counter);
            var operation = new Operation
            {
                EftId = "E" + n.ToString("D9", CultureInfo.InvariantCulture),
                NumOpCo = (100000 + n).ToString(CultureInfo.InvariantCulture),
                Ticket = n.ToString("D6", CultureInfo.InvariantCulture),
                Type = type,
                Amount = amount,
                // The card the terminal read: the original's for money back, else one following the amount.
                Pan = original?.Pan ?? "454881******" + ((amount * 7 + n * 131) % 10000).ToString("D4", CultureInfo.InvariantCulture),
                Auth = ((n * 7919) % 1000000).ToString("D6", CultureInfo.InvariantCulture)
            };
            operations.Add(operation);
            return operation;
        }

        private string Record(Operation o)
        {
            var f = Enumerable.Repeat(string.Empty, 30).ToArray();
            var back = o.Type == "DEVOLUCION" || o.Type == "ANUL.VENTA";
            f[0] = "0"; f[1] = "OPERACION ACEPTADA"; f[2] = o.Ticket; f[3] = o.NumOpCo;
            f[4] = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture); f[5] = o.Type;
            f[6] = (back ? -o.Amount : o.Amount).ToString(CultureInfo.InvariantCulture); f[7] = "EUR";
            f[8] = "A0000000031010"; f[9] = "VISA CREDITO"; f[11] = o.Pan; f[12] = "VISA"; f[13] = "TITULAR";
            f[15] = "0003"; f[19] = "335000001"; f[20] = "00000001"; f[22] = "BANCO"; f[23] = "00";
            f[24] = o.EftId; f[25] = o.Auth; f[28] = "1";
            o.Record = f;
            lastRecord = f;
            return string.Join(";", f);
        }

        private string Totals(string op, bool close)
        {
            var batch = operations.Where(o => o.InBatch).ToList();
            var sales = batch.Where(o => o.Type == "VENTA" && !o.Voided).ToList();
            var refunds = batch.Where(o => o.Type == "DEVOLUCION" && !o.Voided).ToList();
            if (close)
            {
                foreach (var o in batch) o.InBatch = false;
            }
            var n = Interlocked.Increment(ref counter);
            var f = new List<string>
            {
                "0", close ? "CIERRE REALIZADO" : "CONSULTA DE TOTALES", n.ToString("D6", CultureInfo.InvariantCulture),
                (100000 + n).ToString(CultureInfo.InvariantCulture), op, "1",
                "BANCO", sales.Count.ToString(CultureInfo.InvariantCulture), sales.Sum(o => o.Amount).ToString(CultureInfo.InvariantCulture),
                refunds.Count.ToString(CultureInfo.InvariantCulture), refunds.Sum(o => o.Amount).ToString(CultureInfo.InvariantCulture),
                "0", "0"
            };
            return string.Join(";", f);
        }
    }
}

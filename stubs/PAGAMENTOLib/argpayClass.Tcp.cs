// Replacement for the driver's COM class, continued: the host-totals and last-transaction-status calls
// over TCP that the MultiPay plugin (038) makes, on the same plain terminal per address as the other calls.
// The last-transaction status is a short record: result, its text, operation, date, time, STAN,
// online/offline, PAN, amount, outcome.
using System.Globalization;
using System.Linq;

namespace PAGAMENTOLib
{
    public partial class argpayClass
    {
        public void RequestHostTotalTCP(int closing, ref string ip, ref string port, ref string statusIp, ref string statusPort, int socketTimeout, int flags, ref string response)
        {
            var terminal = Use(ip + ":" + port);
            response = terminal.Totals(closing == 1);
            Status(statusIp, statusPort, closing == 1 ? "CLOSING" : "TOTALS");
        }

        public void LastTransStatusTCP(ref string ip, ref string port, ref string response)
        {
            response = Use(ip + ":" + port).LastStatus();
        }

        private sealed partial class Terminal
        {
            internal string LastStatus()
            {
                lock (this)
                {
                    var last = journal.LastOrDefault();
                    if (last == null)
                    {
                        return "KO;NO TRANSACTION";
                    }
                    return string.Join(";", new[]
                    {
                        last.Approved ? "OK" : "KO",
                        last.Outcome,
                        last.Operation,
                        last.Time.ToString("dd/MM/yy", CultureInfo.InvariantCulture),
                        last.Time.ToString("HH:mm", CultureInfo.InvariantCulture),
                        last.Stan,
                        last.Mode,
                        last.Pan,
                        Minor(last.Amount),
                        last.Outcome
                    });
                }
            }
        }
    }
}

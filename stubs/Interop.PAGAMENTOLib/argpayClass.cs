// Replacement for the EPP2 payment terminal's COM class PAGAMENTOLib.argpayClass (a COM object
// driving a terminal we cannot have): the six methods the Argentea plugin calls by reflection, each
// writing its ';'-separated answer into the trailing ref string, as a plain terminal would answer:
// computed from the amount and the transaction id, with the terminal's day totals and last result
// kept for the process (the plugin creates a new object for every call, as COM clients do).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PAGAMENTOLib
{
    public class argpayClass
    {
        private const string TerminalId = "12345678";
        private const string Abi = "03069";

        private class Booked
        {
            public string Kind;
            public string TransactionId;
            public int Amount;
            public bool Approved;
            public bool Voided;
        }

        private static readonly object Sync = new object();
        private static readonly List<Booked> Day = new List<Booked>();
        private static Booked last;
        private static int activations = 1;

        /// <summary>Card payment: amounts ending in 13 cents are declined.</summary>
        public void PagamentoPlus(int operation, int amount, int tmoRev, string transactionId, ref string message)
        {
            lock (Sync)
            {
                var approved = amount > 0 && amount % 100 != 13;
                var pan = Pan(transactionId);
                var acquirer = approved ? AcquirerCode(transactionId) : "";
                Book("ACQUISTO", transactionId, amount, approved);
                message = string.Join(";", TerminalId, amount.ToString(CultureInfo.InvariantCulture), approved ? "OK" : "KO",
                    approved ? "TRANSAZIONE ESEGUITA" : (amount <= 0 ? "IMPORTO NON VALIDO" : "TRANSAZIONE NEGATA"),
                    acquirer, Receipt("ACQUISTO", pan, amount, approved, transactionId));
            }
        }

        /// <summary>Refund of an amount to the card.</summary>
        public void RefundTCP(int operation, int amount, int tmoRev, string transactionId, ref string message)
        {
            lock (Sync)
            {
                var approved = amount > 0;
                Book("RIMBORSO", transactionId, amount, approved);
                message = string.Join(";", TerminalId, amount.ToString(CultureInfo.InvariantCulture), approved ? "OK" : "KO",
                    approved ? "RIMBORSO ESEGUITO" : "IMPORTO NON VALIDO", Receipt("RIMBORSO", Pan(transactionId), amount, approved, transactionId));
            }
        }

        /// <summary>Cancels the last payment, once, when the amount matches it.</summary>
        public void StornoPlus(int operation, int amount, int tmoRev, string transactionId, ref string message)
        {
            lock (Sync)
            {
                var original = Day.LastOrDefault(b => b.Kind == "ACQUISTO" && b.Approved);
                var approved = original != null && !original.Voided && original.Amount == amount && last == original;
                if (approved)
                    original.Voided = true;
                Book("STORNO", transactionId, amount, approved);
                message = string.Join(";", TerminalId, amount.ToString(CultureInfo.InvariantCulture), approved ? "OK" : "KO",
                    approved ? "STORNO ESEGUITO" : "STORNO NON POSSIBILE", approved ? AcquirerCode(original.TransactionId) : "",
                    Receipt("STORNO", Pan(original?.TransactionId), amount, approved, transactionId));
            }
        }

        /// <summary>The result of the last operation; empty when there was none.</summary>
        public void GetLastResponse(ref string message)
        {
            lock (Sync)
            {
                message = last == null ? "" : (last.Approved ? "OK" : "KO");
            }
        }

        /// <summary>Host totals; closeSession 1 also closes the day.</summary>
        public void RichiestaTotaliHost(int operation, int closeSession, ref string message)
        {
            lock (Sync)
            {
                message = Totals(closeSession == 1 ? "CHIUSURA" : "TOTALI HOST");
                if (closeSession == 1)
                    Close();
            }
        }

        /// <summary>Closes the day: the totals, then a new session.</summary>
        public void Chiusura(int operation, ref string message)
        {
            lock (Sync)
            {
                message = Totals("CHIUSURA");
                Close();
            }
        }

        private static void Book(string kind, string transactionId, int amount, bool approved)
        {
            last = new Booked { Kind = kind, TransactionId = transactionId, Amount = amount, Approved = approved };
            Day.Add(last);
        }

        private static void Close()
        {
            Day.Clear();
            activations++;
        }

        private static string Totals(string title)
        {
            var payments = Day.Where(b => b.Approved && b.Kind == "ACQUISTO" && !b.Voided).ToList();
            var refunds = Day.Where(b => b.Approved && b.Kind == "RIMBORSO").ToList();
            var sum = payments.Sum(b => b.Amount) - refunds.Sum(b => b.Amount);
            var receipt = string.Join("\n", title, "TERMINALE " + TerminalId,
                "ACQUISTI N. " + payments.Count + " EUR " + Euro(payments.Sum(b => b.Amount)),
                "RIMBORSI N. " + refunds.Count + " EUR " + Euro(refunds.Sum(b => b.Amount)),
                "TOTALE EUR " + Euro(sum));
            return string.Join(";", activations.ToString(CultureInfo.InvariantCulture), TerminalId, Abi, sum.ToString(CultureInfo.InvariantCulture), "OK", title, receipt);
        }

        private static string Receipt(string title, string pan, int amount, bool approved, string transactionId)
        {
            return string.Join("\n", "ARGENTEA EPP2", title, "PAN " + pan, "IMPORTO EUR " + Euro(amount),
                approved ? "AUT. " + Authorisation(transactionId, amount) : "NEGATA", "RIF. " + transactionId);
        }

        private static string Pan(string transactionId) => "************" + (Hash(transactionId) % 10000).ToString("D4");

        /// <summary>"00" credit, "01" debit, by the card the id stands for.</summary>
        private static string AcquirerCode(string transactionId) => Hash(transactionId) % 2 == 0 ? "00" : "01";

        private static string Authorisation(string transactionId, int amount) => ((Hash(transactionId) + amount) % 1000000).ToString("D6");

        private static int Hash(string text)
        {
            int hash = 17;
            foreach (var c in text ?? "")
                hash = unchecked(hash * 31 + c) & 0x7fffffff;
            return hash;
        }

        private static string Euro(int cents) => (cents / 100m).ToString("0.00", CultureInfo.GetCultureInfo("it-IT"));
    }
}

// Part of the BAXI control replacement: the state and the answers of the plain card terminal that the
// replacement stands for (one per serial port / host address): a journal since the last Z report, open
// pre-auths, a gift card balance and the last result. Every answer is computed from the request:
// the host declines an amount whose minor units end in 51 (response code 51, insufficient funds),
// a void or pre-auth follow-up must name a reference the terminal issued, and reports total the journal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BBS.BAXI
{
    internal sealed class Card
    {
        public Card(string pan, int issuerId, string issuerName)
        {
            Pan = pan;
            IssuerId = issuerId;
            IssuerName = issuerName;
        }

        public string Pan { get; }
        public int IssuerId { get; }
        public string IssuerName { get; }

        public string Truncated => Pan.Length > 4 ? new string('*', Pan.Length - 4) + Pan.Substring(Pan.Length - 4) : Pan;
    }

    internal sealed class JournalEntry
    {
        public int Type;
        public int Amount;
        public string StanAuth;
        public bool Voided;
    }

    internal sealed class Terminal
    {
        private static readonly Dictionary<string, Terminal> terminals = new Dictionary<string, Terminal>();
        private static readonly Card DefaultCard = new Card("4925000000000119", 3, "VISA");

        private readonly object sync = new object();
        private readonly List<JournalEntry> journal = new List<JournalEntry>();
        private readonly Dictionary<string, int> preAuths = new Dictionary<string, int>();
        private LocalModeEventArgs last;
        private int stan;
        private int zCounter;
        private int giftCardBalance;

        private Terminal(string key)
        {
            TerminalId = "7" + (key.Aggregate(0, (h, c) => (h * 31 + c) & 0x7FFFFFF) % 10000000).ToString("D7");
        }

        public string TerminalId { get; }
        public Card InsertedCard { get; set; }
        public string LastReceipt { get; set; }

        public static Terminal For(BaxiCtrl ctrl)
        {
            lock (terminals)
            {
                if (!terminals.TryGetValue(ctrl.TerminalKey, out var terminal))
                {
                    terminal = new Terminal(ctrl.TerminalKey);
                    terminals[ctrl.TerminalKey] = terminal;
                }
                return terminal;
            }
        }

        public static string Now() => DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

        public Card CardOrDefault() => InsertedCard ?? DefaultCard;

        public LocalModeEventArgs Process(TransferAmountArgs args)
        {
            lock (sync)
            {
                var card = CardOrDefault();
                InsertedCard = null;
                var result = NewResult(args, card);
                string reference = null;
                switch (args.Type1)
                {
                    case 48: // purchase
                    case 51: // purchase with cashback
                    case 49: // refund
                    case 52: // pre-auth
                        if (args.Amount1 % 100 == 51) return Remember(Declined(result, "51"));
                        break;
                    case 64: // forced offline purchase: no host, approved offline
                        result.ResponseCode = "Y1";
                        break;
                    case 50: // void of a transaction in the journal
                        reference = TxnRef(args.OptionalData);
                        var original = journal.FirstOrDefault(e => e.StanAuth == reference && !e.Voided && e.Type != 50);
                        if (original == null) return Remember(Rejected(result, "3:9"));
                        original.Voided = true;
                        result.TotalAmount = original.Amount;
                        break;
                    case 65: // update (top up) of an open pre-auth
                    case 66: // cancel of an open pre-auth
                    case 67: // finalize of an open pre-auth
                        reference = args.OptionalData ?? string.Empty;
                        if (!preAuths.ContainsKey(reference)) return Remember(Rejected(result, "3:9"));
                        if (args.Type1 == 65) preAuths[reference] += args.Amount1;
                        else preAuths.Remove(reference);
                        result.OptionalData = reference;
                        break;
                    case 54: // gift card balance
                        result.Result = 1;
                        result.TotalAmount = giftCardBalance;
                        return result;
                    case 56: // gift card deposit
                        giftCardBalance += args.Amount1;
                        result.TotalAmount = giftCardBalance;
                        return result;
                    default:
                        return Remember(Rejected(result, "3:10"));
                }
                if (args.Type1 == 52)
                {
                    result.OptionalData = "PA" + result.StanAuth.Substring(0, 6);
                    preAuths[result.OptionalData] = args.Amount1;
                }
                journal.Add(new JournalEntry { Type = args.Type1, Amount = args.Amount1, StanAuth = result.StanAuth });
                return Remember(result);
            }
        }

        public LocalModeEventArgs Cancelled(TransferAmountArgs args)
        {
            lock (sync)
            {
                var result = NewResult(args, CardOrDefault());
                result.Result = 2;
                result.RejectionSource = 3;
                result.RejectionReason = "2:0";
                result.ResponseCode = string.Empty;
                return Remember(result);
            }
        }

        public LastFinancialResultEventArgs LastFinancialResult()
        {
            lock (sync)
            {
                var l = last;
                if (l == null)
                {
                    return new LastFinancialResultEventArgs { Result = 99, ResultData = string.Empty, TerminalID = TerminalId, RejectionSource = 3, RejectionReason = "3:0" };
                }
                return new LastFinancialResultEventArgs
                {
                    Result = l.Result,
                    IssuerId = l.IssuerId,
                    TruncatedPan = l.TruncatedPan,
                    Timestamp = l.Timestamp,
                    VerificationMethod = l.VerificationMethod,
                    TotalAmount = l.TotalAmount,
                    TipAmount = l.TipAmount,
                    SurchargeAmount = l.SurchargeAmount,
                    StanAuth = l.StanAuth,
                    SequenceNumber = l.SequenceNumber,
                    RejectionSource = l.RejectionSource,
                    RejectionReason = l.RejectionReason,
                    TerminalID = l.TerminalID,
                    CardIssuerName = l.CardIssuerName,
                    ResponseCode = l.ResponseCode,
                    OptionalData = l.OptionalData,
                    TransactionType = l.TransactionType,
                    ResultData = $"{l.Result};{l.TransactionType};{l.TotalAmount};{l.StanAuth};{l.ResponseCode};{l.TruncatedPan};{l.Timestamp}"
                };
            }
        }

        public string Receipt(TransferAmountArgs args, LocalModeEventArgs result, string copy)
        {
            var sb = new StringBuilder();
            sb.Append("TERMINAL ").Append(TerminalId).Append('\n');
            sb.Append(TypeName(args.Type1)).Append('\n');
            sb.Append(result.CardIssuerName).Append(' ').Append(result.TruncatedPan).Append('\n');
            sb.Append("AMOUNT ").Append((args.Amount1 / 100m).ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
            sb.Append("STAN/AUTH ").Append(result.StanAuth).Append('\n');
            sb.Append(result.Result == 2 ? (result.RejectionReason == "2:0" ? "CANCELLED" : "REJECTED " + result.ResponseCode) : "APPROVED").Append('\n');
            sb.Append(copy).Append('\n');
            sb.Append('\f');
            return sb.ToString();
        }

        public string Report(int admCode)
        {
            lock (sync)
            {
                var sb = new StringBuilder();
                sb.Append(admCode == 12599 ? "Z REPORT" : admCode == 12592 ? "RECONCILIATION" : "X REPORT").Append('\n');
                sb.Append("TERMINAL ").Append(TerminalId).Append('\n');
                foreach (var group in journal.GroupBy(e => e.Type).OrderBy(g => g.Key))
                {
                    sb.Append(TypeName(group.Key)).Append(' ').Append(group.Count()).Append(' ')
                      .Append((group.Sum(e => e.Amount) / 100m).ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
                }
                sb.Append("TOTAL ").Append(journal.Count).Append(' ')
                  .Append((journal.Sum(e => e.Type == 49 || e.Type == 50 ? -e.Amount : e.Amount) / 100m).ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
                if (admCode == 12599)
                {
                    zCounter++;
                    sb.Append("Z COUNTER ").Append(zCounter).Append('\n');
                    journal.Clear();
                }
                sb.Append('\f');
                return sb.ToString();
            }
        }

        private LocalModeEventArgs NewResult(TransferAmountArgs args, Card card)
        {
            stan++;
            var stanAuth = stan.ToString("D6") + (((stan * 7919) ^ args.Amount1) & 0xFFFFFF).ToString("X6");
            return new LocalModeEventArgs
            {
                Result = 0,
                RejectionSource = 0,
                RejectionReason = "0:0",
                ResponseCode = "00",
                StanAuth = stanAuth,
                SequenceNumber = stan.ToString("D4"),
                Timestamp = Now(),
                TotalAmount = args.Amount1,
                TruncatedPan = card.Truncated,
                IssuerId = card.IssuerId,
                CardIssuerName = card.IssuerName,
                // Contactless up to 500.00, PIN above.
                VerificationMethod = args.Amount1 <= 50000 ? 4 : 0,
                TerminalID = TerminalId,
                TransactionType = args.Type1,
                LocalModeResultData = args.HostData
            };
        }

        private static LocalModeEventArgs Declined(LocalModeEventArgs result, string responseCode)
        {
            result.Result = 2;
            result.RejectionSource = 0;
            result.RejectionReason = "3:2";
            result.ResponseCode = responseCode;
            return result;
        }

        private static LocalModeEventArgs Rejected(LocalModeEventArgs result, string reason)
        {
            result.Result = 2;
            result.RejectionSource = 3;
            result.RejectionReason = reason;
            result.ResponseCode = string.Empty;
            return result;
        }

        private LocalModeEventArgs Remember(LocalModeEventArgs result)
        {
            last = result;
            return result;
        }

        private static string TxnRef(string optionalData)
        {
            if (string.IsNullOrEmpty(optionalData)) return string.Empty;
            try
            {
                return JObject.Parse(optionalData).SelectToken("$..txnref")?.ToString() ?? string.Empty;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return string.Empty;
            }
        }

        private static string TypeName(int type) => type switch
        {
            48 => "PURCHASE",
            51 => "PURCHASE WITH CASHBACK",
            49 => "REFUND",
            50 => "REVERSAL",
            52 => "PRE-AUTH",
            65 => "PRE-AUTH TOP UP",
            66 => "PRE-AUTH CANCEL",
            67 => "PRE-AUTH COMPLETION",
            64 => "FORCED OFFLINE",
            54 => "GIFT CARD BALANCE",
            56 => "GIFT CARD DEPOSIT",
            _ => "TYPE " + type
        };
    }

    /// <summary>TLD records: tag, 0x1F, 4-digit length, 0x1F, data, 0x1E.</summary>
    internal static class Tld
    {
        private const char FieldSep = (char)31;
        private const char RecordSep = (char)30;

        public static byte[] Build(params (string tag, string data)[] records)
        {
            var sb = new StringBuilder();
            foreach (var (tag, data) in records)
            {
                sb.Append(tag).Append(FieldSep).Append(data.Length.ToString("D4")).Append(FieldSep).Append(data).Append(RecordSep);
            }
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        public static byte[] Find(string tag, byte[] tld)
        {
            if (tld == null) return null;
            int i = 0;
            while (i < tld.Length)
            {
                int sep1 = Array.IndexOf(tld, (byte)FieldSep, i);
                if (sep1 < 0 || sep1 + 5 >= tld.Length + 1) return null;
                var recordTag = Encoding.ASCII.GetString(tld, i, sep1 - i);
                if (sep1 + 5 >= tld.Length || tld[sep1 + 5] != FieldSep) return null;
                if (!int.TryParse(Encoding.ASCII.GetString(tld, sep1 + 1, 4), out int length)) return null;
                int dataStart = sep1 + 6;
                if (dataStart + length > tld.Length) return null;
                if (recordTag == tag)
                {
                    var value = new byte[length];
                    Array.Copy(tld, dataStart, value, 0, length);
                    return value;
                }
                i = dataStart + length;
                if (i < tld.Length && tld[i] == RecordSep) i++;
            }
            return null;
        }
    }
}

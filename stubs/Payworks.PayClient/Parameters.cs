// Replacement for the PayClient SDK's transaction parameter builders: what a charge or refund asks for.
using Newtonsoft.Json;

namespace Payworks.PayClient.Transactions
{
    public class TransactionParameters
    {
        [JsonProperty("kind")] public string Kind { get; private set; }
        [JsonProperty("amount")] public decimal? Amount { get; private set; }
        [JsonProperty("currency")] public string Currency { get; private set; }
        [JsonProperty("subject")] public string SubjectText { get; private set; }
        [JsonProperty("customIdentifier")] public string CustomIdentifierText { get; private set; }
        [JsonProperty("referencedTransactionIdentifier")] public string ReferencedIdentifier { get; private set; }

        public class Builder
        {
            private readonly TransactionParameters p = new TransactionParameters();

            public Builder Charge(decimal amount, Currency currency)
            {
                p.Kind = "CHARGE"; p.Amount = amount; p.Currency = currency.ToString();
                return this;
            }

            public Builder Refund(decimal amount, Currency currency)
            {
                p.Kind = "REFUND"; p.Amount = amount; p.Currency = currency.ToString();
                return this;
            }

            /// <summary>A refund of an earlier transaction, by its identifier.</summary>
            public Builder Refund(string transactionIdentifier)
            {
                p.Kind = "REFUND"; p.ReferencedIdentifier = transactionIdentifier;
                return this;
            }

            public Builder Subject(string subject) { p.SubjectText = subject; return this; }

            public Builder CustomIdentifier(string customIdentifier) { p.CustomIdentifierText = customIdentifier; return this; }

            public TransactionParameters Build() => p;
        }
    }
}

namespace Payworks.PayClient.Transactions.Process
{
    public class TransactionProcessParameters
    {
        public class Builder
        {
            public TransactionProcessParameters Build() => new TransactionProcessParameters();
        }
    }
}

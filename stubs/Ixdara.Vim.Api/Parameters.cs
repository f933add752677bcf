// Replacement for the VIM SDK's request parameters and their builders: only what the plugin calls.
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.Token;

namespace Ixdara.Vim.Api.Parameters
{
    public class LoginParameters
    {
        public string SoftwareVersion { get; private set; }
        public string SoftwareName { get; private set; }
        public string SoftwareManufacturer { get; private set; }
        public string EcrId { get; private set; }
        public string EcrSerial { get; private set; }
        public List<EcrCapabilitiesType> EcrCapabilities { get; } = new List<EcrCapabilitiesType>();
        public LanguageType EcrLanguage { get; private set; }

        public class Builder
        {
            private readonly LoginParameters p = new LoginParameters();
            public Builder SoftwareVersion(string value) { p.SoftwareVersion = value; return this; }
            public Builder SoftwareName(string value) { p.SoftwareName = value; return this; }
            public Builder SoftwareManufacturer(string value) { p.SoftwareManufacturer = value; return this; }
            public Builder EcrId(string value) { p.EcrId = value; return this; }
            public Builder EcrSerial(string value) { p.EcrSerial = value; return this; }
            public Builder AddEcrCapability(EcrCapabilitiesType value) { p.EcrCapabilities.Add(value); return this; }
            public Builder EcrLanguage(LanguageType value) { p.EcrLanguage = value; return this; }
            public LoginParameters Build() => p;
        }
    }

    public class LogoutParameters
    {
        public string EcrId { get; private set; }

        public class Builder
        {
            private readonly LogoutParameters p = new LogoutParameters();
            public Builder EcrId(string value) { p.EcrId = value; return this; }
            public LogoutParameters Build() => p;
        }
    }

    /// <summary>A purchase, refund or reversal, as built by one of the three builders.</summary>
    public class TransactionParameters
    {
        public VimTransactionType Type { get; private set; }
        public string EcrId { get; private set; }
        public TransactionId EcrTransactionId { get; private set; }
        public TransactionId TerminalTransactionId { get; private set; }
        public string TerminalId { get; private set; }
        public decimal Amount { get; private set; }
        public decimal CashbackAmount { get; private set; }
        public CurrencyType Currency { get; private set; }
        public List<TokenRequest> TokenRequests { get; } = new List<TokenRequest>();

        public class PurchaseBuilder
        {
            private readonly TransactionParameters p = new TransactionParameters { Type = VimTransactionType.PURCHASE };
            public PurchaseBuilder EcrId(string value) { p.EcrId = value; return this; }
            public PurchaseBuilder EcrTransactionId(TransactionId value) { p.EcrTransactionId = value; return this; }
            public PurchaseBuilder Amount(decimal value) { p.Amount = value; return this; }
            public PurchaseBuilder CashbackAmount(decimal value) { p.CashbackAmount = value; return this; }
            public PurchaseBuilder Currency(CurrencyType value) { p.Currency = value; return this; }
            public PurchaseBuilder AddTokenRequest(TokenRequest value) { p.TokenRequests.Add(value); return this; }
            public TransactionParameters Build() => p;
        }

        public class RefundBuilder
        {
            private readonly TransactionParameters p = new TransactionParameters { Type = VimTransactionType.REFUND };
            public RefundBuilder EcrId(string value) { p.EcrId = value; return this; }
            public RefundBuilder EcrTransactionId(TransactionId value) { p.EcrTransactionId = value; return this; }
            public RefundBuilder Amount(decimal value) { p.Amount = value; return this; }
            public RefundBuilder Currency(CurrencyType value) { p.Currency = value; return this; }
            public TransactionParameters Build() => p;
        }

        public class ReversalBuilder
        {
            private readonly TransactionParameters p = new TransactionParameters { Type = VimTransactionType.REVERSAL };
            public ReversalBuilder EcrId(string value) { p.EcrId = value; return this; }
            public ReversalBuilder TerminalId(string value) { p.TerminalId = value; return this; }
            public ReversalBuilder TerminalTransactionId(TransactionId value) { p.TerminalTransactionId = value; return this; }
            public ReversalBuilder Amount(decimal value) { p.Amount = value; return this; }
            public TransactionParameters Build() => p;
        }
    }

    public class TransactionStatusParameters
    {
        public string EcrId { get; private set; }
        public TransactionStatusType TransactionStatusType { get; private set; }
        public string ReferenceServiceId { get; private set; }

        public class Builder
        {
            private readonly TransactionStatusParameters p = new TransactionStatusParameters();
            public Builder EcrId(string value) { p.EcrId = value; return this; }
            public Builder TransactionStatusType(TransactionStatusType value) { p.TransactionStatusType = value; return this; }
            public Builder ReferenceServiceId(string value) { p.ReferenceServiceId = value; return this; }
            public TransactionStatusParameters Build() => p;
        }
    }

    public class AdminParameters
    {
        public string EcrId { get; private set; }
        public ServiceIdentificationType ServiceIdentification { get; private set; }

        public class Builder
        {
            private readonly AdminParameters p = new AdminParameters();
            public Builder EcrId(string value) { p.EcrId = value; return this; }
            public Builder ServiceIdentification(ServiceIdentificationType value) { p.ServiceIdentification = value; return this; }
            public AdminParameters Build() => p;
        }
    }

    public class ReconciliationParameters
    {
        public string EcrId { get; private set; }
        public ReconciliationType ReconciliationType { get; private set; }

        public class Builder
        {
            private readonly ReconciliationParameters p = new ReconciliationParameters();
            public Builder EcrId(string value) { p.EcrId = value; return this; }
            public Builder ReconciliationType(ReconciliationType value) { p.ReconciliationType = value; return this; }
            public ReconciliationParameters Build() => p;
        }
    }

    public class AbortParameters
    {
        public string EcrId { get; private set; }

        public class Builder
        {
            private readonly AbortParameters p = new AbortParameters();
            public Builder EcrId(string value) { p.EcrId = value; return this; }
            public AbortParameters Build() => p;
        }
    }
}

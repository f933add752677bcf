// Replacement for the VIM SDK's result objects handed to the listeners: only what the plugin reads.
using System.Collections.Generic;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.PaymentInstrumentData;
using Ixdara.Vim.Api.Common.ReceiptData;

namespace Ixdara.Vim.Api.Results
{
    public class TransactionResult
    {
        public VimTransactionType TransactionType { get; set; }
        public AuthenticationMethodType AuthenticationMethod { get; set; }
        public PaymentInstrument PaymentInstrumentData { get; set; }
        public TransactionId TerminalTransactionId { get; set; }
        public TransactionId EcrTransactionId { get; set; }
        public string TerminalId { get; set; }
        public string ServiceId { get; set; }
        public string ApprovalCode { get; set; }
        public List<Receipt> Receipts { get; set; } = new List<Receipt>();
        public decimal AuthorizedAmount { get; set; }
        public decimal CashbackAmount { get; set; }
        public decimal TipAmount { get; set; }
    }

    public class TransactionFailureResult
    {
        public FailureErrorType Error { get; set; }
        public string AdditionalReason { get; set; }
        public VimTransactionType TransactionType { get; set; }
        public PaymentInstrument PaymentInstrumentData { get; set; }
        public TransactionId TerminalTransactionId { get; set; }
        public TransactionId EcrTransactionId { get; set; }
        public string TerminalId { get; set; }
        public string ServiceId { get; set; }
        public List<Receipt> Receipts { get; set; } = new List<Receipt>();
    }

    public class TransactionStatusResult
    {
        public bool IsTransactionSuccess { get; set; }
        public TransactionResult TransactionResult { get; set; }
        public TransactionFailureResult TransactionFailureResult { get; set; }
        public string ServiceId { get; set; }
    }

    public class TransactionStatusFailureResult
    {
        public FailureErrorType Error { get; set; }
        public string AdditionalReason { get; set; }
    }

    public class LoginResult
    {
        public TerminalGlobalStatus TerminalGlobalStatus { get; set; }
    }

    public class LoginFailureResult
    {
        public FailureErrorType Error { get; set; }
        public string AdditionalReason { get; set; }
    }

    public class LogoutResult { }

    public class LogoutFailureResult
    {
        public FailureErrorType Error { get; set; }
        public string AdditionalReason { get; set; }
    }

    public class ReconciliationResult { }

    public class ReconciliationFailureResult
    {
        public FailureErrorType Error { get; set; }
        public string AdditionalReason { get; set; }
    }

    public class AdminResult { }

    public class AdminFailureResult
    {
        public FailureErrorType Error { get; set; }
        public string AdditionalReason { get; set; }
    }
}

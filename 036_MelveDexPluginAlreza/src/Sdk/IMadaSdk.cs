using System;
using MelveDex.Plugin.Alreza.Contracts;

namespace MelveDex.Plugin.Alreza.Sdk;

/// <summary>
/// Each call returns an int code paired with the parsed result, so callers must check both;
/// disposing releases the terminal connection.
/// </summary>
internal interface IMadaSdk : IDisposable
{
    (int, TransactionResult) Purchase(string amount, string ecrNumber);
    (int, TransactionResult) Refund(string amount, string rrnNumber, string ecrNumber, string transactionDate);
    (int, TransactionResult) Reversal(string ecrNumber);
    (int, TransactionResult) Reconciliation();
    (int, TransactionResult) ReSendLastCommand();
}

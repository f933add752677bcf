/*
 * Declares a disposable SDK whose calls take amounts, ECR and RRN numbers and dates as strings,
 * each returning an int code with a TransactionResult; reconciliation and resend take no
 * arguments.
 */
using System;
using MelveDex.Plugin.Alreza.Contracts;

namespace MelveDex.Plugin.Alreza.Sdk;

internal interface IMadaSdk : IDisposable
{
    (int response, TransactionResult transactionResult) Purchase(string amount, string ecrNumber);
    (int response, TransactionResult transactionResult) Refund(string amount, string rrnNumber, string ecrNumber, string transactionDate);
    (int response, TransactionResult transactionResult) Reversal(string ecrNumber);
    (int response, TransactionResult transactionResult) Reconciliation();
    (int response, TransactionResult transactionResult) ReSendLastCommand();
}

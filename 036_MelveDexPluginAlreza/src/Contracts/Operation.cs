/*
 * Lists five operation kinds: purchase, refund, Z report, void, last-transaction lookup.
 */
namespace MelveDex.Plugin.Alreza.Contracts;

internal enum Operation
{
    Purchase,
    Refund,
    ZReport,
    Void,
    GetLastTransaction
}

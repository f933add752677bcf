/*
 * Lists the field keys of a transaction result, from result code and text through amount, card and
 * merchant details to the authorisation and read-type fields.
 */
namespace MelveDex.Plugin.LorneDex
{
    public enum TransactionKey
    {
        CodeResult,
        Text,
        Ticket,
        NumOpCo,
        Date,
        TransactionType,
        Amount,
        Currency,
        AID,
        LBL,
        Bin,
        CardNo,
        CardBrand,
        CardHolder,
        Country,
        Issuer,
        Network,
        CardType,
        TaxFree,
        MerchantNo,
        Terminal,
        SessionId,
        Bank,
        ARC,
        NumOPBco,
        AuthCode,
        NumRefTP,
        ReadType,
        CVM
    }
}

// IDTechDirectInputMessage.Data.CreditTypes: the credit-term codes of an in-house library that no
// folder holds, written from the caller (TRANSACTION: "TCC 6 Soleka", "'Not First' TCC 8"): only the
// members it reads.
namespace IDTechDirectInputMessage.Data
{
    public enum CreditTypes
    {
        Shotef = 6,
        NotFirst = 8
    }
}

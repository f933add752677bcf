/*
 * ISO 4217 numeric currency codes, with 0 as the unset value.
 */
namespace EmvModels
{
    public enum CurrencyISO
    {
        UNKNOW = 0,
        NIS = 376,
        USD = 840,
        EUR = 978
    }
}

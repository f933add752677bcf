/*
 * Languages start at 1 (hebrew 1, english 2, arabic 3), so a default 0 is undefined.
 */
namespace EmvModels
{
    public enum EmvUiLang
    {
        hebrew = 1, english, arabic
    }
}

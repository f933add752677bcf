/*
 * Turns null or empty strings into null and returns any other string, including whitespace,
 * unchanged.
 */
namespace TelreVia.Utilities
{
    public static class  NotBlankValueExtension

    {
        public static string NotBlankValue(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return value;
        }
    }
}

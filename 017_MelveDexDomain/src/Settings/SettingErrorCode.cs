/*
 * Enumerates setting failure kinds; InvalidKey is zero and IsEmpty four.
 */
namespace MelveDex.Domain.Settings
{
    public enum SettingErrorCode
    {
        InvalidKey,
        DataTypeMismatch,
        ReadOnly,
        Unknown,
        IsEmpty
    }
}

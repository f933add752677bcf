/*
 * Exposes Commands.General.SET_TERMINAL_LOCALE as Set_Terminal_Locale, forwarding the language
 * string and session settings unchanged to the base.
 */
using MX.Commands;
using MX.Models.CommandsStruct;


namespace MX
{
    public class Set_Terminal_Locale : Commands.General.SET_TERMINAL_LOCALE
    {
        public Set_Terminal_Locale(string language, int SessionId = 0, bool IsTrainingMode = false) : base(language, SessionId, IsTrainingMode)
        {
        }
    }
}

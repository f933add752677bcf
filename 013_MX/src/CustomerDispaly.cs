/*
 * Exposes Commands.Device.CUSTOM_DSP as CustomerDispaly. The content is given either as one
 * HtmlPage string or as an array of Lines, and each form is forwarded unchanged to the matching
 * base constructor.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class CustomerDispaly : Commands.Device.CUSTOM_DSP
    {
        public CustomerDispaly(string HtmlPage, int SessionId = 0, bool IsTrainingMode = false) : base(HtmlPage, SessionId, IsTrainingMode)
        {
        }
        public CustomerDispaly(string[] Lines, int SessionId = 0, bool IsTrainingMode = false) : base(Lines, SessionId, IsTrainingMode)
        {
        }
    }
}

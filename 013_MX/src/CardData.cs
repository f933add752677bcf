/*
 * Exposes Commands.Device.CARD_DATA as CardData. Both constructors take Timeout and Manual, and
 * the second adds a TextMessage placed before Manual. All arguments are forwarded unchanged.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class CardData : Commands.Device.CARD_DATA
    {
        public CardData(int Timeout, string Manual, int SessionId = 0, bool IsTrainingMode = false) : base(Timeout, Manual, SessionId, IsTrainingMode)
        {
        }
        public CardData(int Timeout, string TextMessage, string Manual, int SessionId = 0, bool IsTrainingMode = false) : base(Timeout, TextMessage, Manual, SessionId, IsTrainingMode)
        {
        }
    }
}

/*
 * Exposes Commands.Admin.REGISTER_POS as RegisterPos with two constructors. One takes Store and
 * Lane as strings; the other takes integer Chain, Store and Lane and adds an EcrId. Both forward
 * everything unchanged.
 */
using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class RegisterPos : Commands.Admin.REGISTER_POS
    {
        public RegisterPos(string Store, string Lane, string Pos_type, int SessionId = 0, bool IsTrainingMode = false) : base(Store, Lane, Pos_type, SessionId, IsTrainingMode)
        {
        }
        public RegisterPos(int Chain, int Store, int Lane, string Pos_type, string EcrId, int SessionId = 0, bool IsTrainingMode = false)
              : base(Chain, Store, Lane, Pos_type, EcrId, SessionId, IsTrainingMode)
        {

        }

    }
}

using MX.Commands;
using MX.Models.CommandsStruct;

namespace MX
{
    public class GetTransDetails : Commands.Report.GET_TRANS_DETAILS
    {
        /// <summary>
        /// Gets transaction details, looked up by ByUid or ByTransId.
        /// </summary>
        public GetTransDetails(string ByUid, string ByTransId, int SessionId = 0, bool IsTrainingMode = false) : base(ByUid, ByTransId, SessionId, IsTrainingMode)
        {
        }
    }
}

using MelveDex.Domain.EFT;
using System;

namespace MelveDex.Plugin.PayWorks.Standard.http
{
    /// <summary>
    /// Maps text values from the pay server's web API to host enums; matching is case-insensitive
    /// and a null argument throws.
    /// </summary>
    static class MappingService
    {
        public static EFTVerificationMethod GetFTVerificationMethod(string method)
        {
            switch (method.ToUpper())
            {
                case "SIGNATURE": return EFTVerificationMethod.SIGNATURE;
                case "PIN_OFFLINE_PLAINTEXT": return EFTVerificationMethod.PIN_OFFLINE_PLAINTEXT;
                case "ONLINE": return EFTVerificationMethod.ONLINE;
                default: return EFTVerificationMethod.UNKNOWN;
            }
        }
        public static TransactionType GetTransactionType(string type)
        {
            switch (type.ToUpper())
            {
                case "CHARGE": return TransactionType.PURCHASE;
                case "REFUND": return TransactionType.REFUND;
                default: return TransactionType.UNKNOWN;
            }
        }
        public static AuthorizationStatus GetAuthStatus(string status)
        {
            switch (status.ToUpper())
            {
                case "APPROVED": return AuthorizationStatus.APPROVED;
                case "DECLINED": return AuthorizationStatus.DECLINED;
                case "ABORTED": return AuthorizationStatus.ABORTED;
                default: return AuthorizationStatus.ERROR;
            }
        }
        /// <summary>
        /// Only "ERROR" counts as failure; declined and unknown statuses still map to Success.
        /// </summary>
        public static ResultCode GetStatusCode(string status)
        {
            switch (status.ToUpper())
            {
                case "ERROR": return ResultCode.Failure;
                case "APPROVED": return ResultCode.Success;
                default: return ResultCode.Success;
            }
        }
    }
}

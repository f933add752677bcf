/*
 * Translates status, type and method strings into host enums. Each mapper upper-cases its input
 * first, so matching ignores case, e.g. "approved" and "Approved" both give Approved. Unmatched
 * strings fall to a default, and a null input throws from ToUpper.
 */
using MelveDex.Domain.EFT;
using System;

namespace MelveDex.Plugin.PayWorks.Standard.http
{
    static class MappingService
    {
        public static EFTVerificationMethod GetFTVerificationMethod(string method)
        {
            switch (method.ToUpper())
            {
                case "SIGNATURE": return EFTVerificationMethod.Signature;
                case "PIN_OFFLINE_PLAINTEXT": return EFTVerificationMethod.OfflinePIN;
                case "ONLINE": return EFTVerificationMethod.OnlinePIN;
                default: return EFTVerificationMethod.Unknown;
            }
        }
        public static TransactionType GetTransactionType(string type)
        {
            switch (type.ToUpper())
            {
                case "CHARGE": return TransactionType.Purchase;
                case "REFUND": return TransactionType.Refund;
                default: return TransactionType.Unknown;
            }
        }
        public static AuthorizationStatus GetAuthStatus(string status)
        {
            switch (status.ToUpper())
            {
                case "APPROVED": return AuthorizationStatus.Approved;
                case "DECLINED": return AuthorizationStatus.Declined;
                // "ABORTED" maps to Cancelled, the same status ResponseConstructor gives a library
                // Error.
                case "ABORTED": return AuthorizationStatus.Cancelled;
                default: return AuthorizationStatus.None;
            }
        }
        /// <summary>
        /// Only "ERROR" gives Error; "APPROVED" and every other status, including an unknown one,
        /// give Success.
        /// </summary>
        public static ResultCode GetStatusCode(string status)
        {
            switch (status.ToUpper())
            {
                case "ERROR": return ResultCode.Error;
                case "APPROVED": return ResultCode.Success;
                default: return ResultCode.Success;
            }
        }
    }
}

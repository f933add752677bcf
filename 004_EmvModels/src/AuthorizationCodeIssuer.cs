/*
 * Issuer codes 0 to 8. Values 0 to 6 pair with the acquirer codes under matching names, while 7
 * and 8 are separate approvals.
 */
namespace EmvModels
{
    public enum AuthorizationCodeIssuer
    {
        CommitNoApproval = 0,
        ApprovaByIssuer = 1,
        RefuseByIssuer = 2,
        ApproveByProccesor = 3,
        RefuseByProccessor = 4,
        ApproveByPhoneAnswer = 5,
        RefuseByPhoneAnswer = 6,
        ApproveByIssuerGetApprovalOnly = 7,
        ApproveByChipFallback = 8
    }
}

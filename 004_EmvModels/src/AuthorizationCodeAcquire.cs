/*
 * Codes 0 to 7, where 0 commits without approval. From 1 to 6, odd values approve and even values
 * refuse.
 */
namespace EmvModels
{
    public enum AuthorizationCodeAcquire
    {
        CommitNoApproval = 0,
        ApprovaByAcquire = 1,
        RefuseByAcquere = 2, 
        ApproveByProccesor = 3,
        RefuseByProccessor = 4,
        ApproveByPhoneAnswer = 5,
        RefuseByPhoneAnswer = 6,
        ApproveByAcquireObligo = 7

    }
}

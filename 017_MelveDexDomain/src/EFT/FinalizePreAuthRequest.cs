/*
 * Extends the shared request with the original transaction identifiers and card details, both
 * created empty by the constructor. Its text forms put the base request text first and then their
 * own section, with card numbers masked by CardDetails.
 */
namespace MelveDex.Domain.EFT
{
    public class FinalizePreAuthRequest : BaseRequest
    {
        public TransactionIdentification OriginalIds { get; set; }
        public CardDetails CardDetails { get; set; }

        public FinalizePreAuthRequest () : base()
        {
            OriginalIds = new TransactionIdentification ();
            CardDetails = new CardDetails ();
        }

        public override string ToString ()
        {
            return base.ToString() + $" [FinalizePreAuthRequest: "
                + $"OriginalIds={OriginalIds}; "
                + $"CardDetails={CardDetails}]";     
        }

        public string PrettyPrint ()
        {
            return base.PrettyPrint() + $"\n[FinalizePreAuthRequest: \n"
                + $"  OriginalIds={OriginalIds?.PrettyPrint()}; "
                + $"\n  CardDetails={CardDetails?.PrettyPrint()}]";
        }
    }
}

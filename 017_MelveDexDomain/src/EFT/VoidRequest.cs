/*
 * Extends the shared request with card details and the original transaction identifiers, both
 * created empty so they are not null by default. The text forms append them after the base request
 * text, with card numbers masked.
 */
namespace MelveDex.Domain.EFT
{
    public class VoidRequest : BaseRequest
    {
        public TransactionIdentification OriginalIds { get; set; }
        public CardDetails CardDetails { get; set; }

        public VoidRequest () : base()
        {
            OriginalIds = new TransactionIdentification ();
            CardDetails = new CardDetails ();
        }

        public override string ToString ()
        {
            return base.ToString() + $" [VoidRequest: "
                + $"CardDetails={CardDetails}; "
                + $"OriginalIds={OriginalIds}]";     
        }

        public string PrettyPrint ()
        {
            return base.PrettyPrint() + $"\n[VoidRequest: \n"
                + $"  CardDetails={CardDetails?.PrettyPrint()}; "
                + $"\n  OriginalIds={OriginalIds?.PrettyPrint()}]";
        }
    }
}

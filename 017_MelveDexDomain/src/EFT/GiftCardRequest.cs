/*
 * Adds card details to the shared request, created empty so they are not null by default, and
 * appends them, with card numbers masked, after the base request text.
 */
namespace MelveDex.Domain.EFT
{
	public class GiftCardRequest : BaseRequest
	{
		public CardDetails CardDetails { get; set; }

		public GiftCardRequest () : base ()
		{
			CardDetails = new CardDetails ();
		}

        public override string ToString ()
        {
            return base.ToString() + $" [GiftCardRequest: "
                + $"CardDetails={CardDetails}]";     
        }

        public string PrettyPrint ()
        {
            return base.PrettyPrint() + $"\n[GiftCardRequest: \n"
                + $"  CardDetails={CardDetails?.PrettyPrint()}]";
        }
    }
}

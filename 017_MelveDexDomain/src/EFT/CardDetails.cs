using System;

namespace MelveDex.Domain.EFT
{
	/// <summary>
	/// Card data; each field starts as an empty string, never null.
	/// </summary>
	public class CardDetails
    {
		/// <summary>
		/// CardNumber and CardVerificationNumber are written in full by ToString and PrettyPrint.
		/// </summary>
		public String CardNumber { get; set; }
		public String CardExpiryDate { get; set; }
		public String CardIssuer { get; set; }
		public String CardIssuerId { get; set; }
		public String CardVerificationNumber { get; set; }
		public String PAR { get; set; }

        public CardDetails()
        {
			this.CardNumber = String.Empty;
			this.CardExpiryDate = String.Empty;
			this.CardIssuer = String.Empty;
			this.CardIssuerId = String.Empty;
			this.CardVerificationNumber = String.Empty;
			this.PAR = String.Empty;
        }

        public override string ToString ()
		{
			// There is no separator between CardVerificationNumber and PAR, so the two values run
			// together.
			return $"[CardDetails: CardNumber={CardNumber}; CardExpiryDate={CardExpiryDate}; CardIssuer={CardIssuer}; CardIssuerId={CardIssuerId}" +
				$";CardVerificationNumber={CardVerificationNumber}PAR={PAR}]";
		}

		public string PrettyPrint()
		{
			return $"[CardDetails: \n   CardNumber={CardNumber}; \n   CardExpiryDate={CardExpiryDate}; \n   CardIssuer={CardIssuer}; \n   " +
				$"CardIssuerId={CardIssuerId}" +
				$"\n   CardVerificationNumber={CardVerificationNumber}\n   PAR={PAR}]";
		}
	}
}

/*
 * Holds card data strings, all starting empty, and prints them with the card number and the
 * verification number masked by the private Mask helper.
 */
using System;

namespace MelveDex.Domain.EFT
{
	public class CardDetails
    {
		/// <summary>
		/// ToString and PrettyPrint show only the last four characters of CardNumber and hide CardVerificationNumber.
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
			return $"[CardDetails: CardNumber={Mask(CardNumber, 4)}; CardExpiryDate={CardExpiryDate}; CardIssuer={CardIssuer}; CardIssuerId={CardIssuerId}" +
				$";CardVerificationNumber={Mask(CardVerificationNumber, 0)}PAR={PAR}]";
		}

		public string PrettyPrint()
		{
			return $"[CardDetails: \n   CardNumber={Mask(CardNumber, 4)}; \n   CardExpiryDate={CardExpiryDate}; \n   CardIssuer={CardIssuer}; \n   " +
				$"CardIssuerId={CardIssuerId}" +
				$"\n   CardVerificationNumber={Mask(CardVerificationNumber, 0)}\n   PAR={PAR}]";
		}

		/// <summary>
		/// Replaces all but the last visible characters with asterisks and keeps the length:
		/// "12345678" with visible 4 gives "****5678", and with visible 0 gives "********". Null or
		/// empty input comes back unchanged, and a value no longer than visible is starred
		/// entirely, so "123" with visible 4 gives "***".
		/// </summary>
		private static string Mask(string value, int visible)
		{
			if (String.IsNullOrEmpty(value))
				return value;
			if (value.Length <= visible)
				return new string('*', value.Length);
			return new string('*', value.Length - visible) + value.Substring(value.Length - visible);
		}
	}
}

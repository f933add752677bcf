/*
 * Groups the money figures of one transaction as decimals plus a currency, all starting at zero
 * with an Unknown currency, and renders them as text for logs. The class does no arithmetic:
 * TotalAmount is stored as given and is not computed from the other parts.
 */
using System;

namespace MelveDex.Domain.EFT
{
	public class AmountBreakdown
    {
		public Decimal TotalAmount { get; set; }
		public Decimal TaxAmount { get; set; }
		public Decimal CashbackAmount { get; set; }
		public Decimal SurchargeAmount { get; set; }
		public Decimal TipAmount { get; set; }
		public Decimal PointAmount { get; set; }
		public CurrencyCode CurrencyCode { get; set; }

		public AmountBreakdown ()
		{
			// PointAmount is not assigned here, but as a Decimal it still starts at zero by
			// default.
			this.TotalAmount = Decimal.Zero;
			this.TaxAmount = Decimal.Zero;
			this.CashbackAmount = Decimal.Zero;
			this.SurchargeAmount = Decimal.Zero;
			this.TipAmount = Decimal.Zero;
			this.CurrencyCode = CurrencyCode.Unknown;
		}

		public override string ToString ()
		{
			return "[AmountBreakdown: "
				 + $"TotalAmount={TotalAmount}; "
				 + $"TaxAmount={TaxAmount}; "
				 + $"CashbackAmount={CashbackAmount}; "
				 + $"SurchargeAmount={SurchargeAmount}; "
				 + $"TipAmount={TipAmount}; "
				 + $"PointAmount={PointAmount}; "
				 + $"CurrencyCode={CurrencyCode}]";
		}

		public string PrettyPrint()
		{
			return "[AmountBreakdown: \n"
				+ $"   TotalAmount={TotalAmount}; \n"
				+ $"   TaxAmount={TaxAmount}; \n"
				+ $"   CashbackAmount={CashbackAmount}; \n"
				+ $"   SurchargeAmount={SurchargeAmount}; \n"
				+ $"   TipAmount={TipAmount}; \n"
				+ $"   PointAmount={PointAmount}; \n"
				+ $"   CurrencyCode={CurrencyCode}]";
		}
	}
}

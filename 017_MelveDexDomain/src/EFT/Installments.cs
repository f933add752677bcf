/*
 * Describes a payment split into parts: the count of parts, the current index, and the amounts of
 * the first part and the remaining parts, all starting at zero.
 */
using System;
namespace MelveDex.Domain.EFT
{
	public class Installments
	{
		/// <summary>
		/// Both counters start at zero, and nothing here checks that CurrentInstallmentIndex stays
		/// below NumberOfInstallments or that the amounts add up.
		/// </summary>
		public Int32 NumberOfInstallments { get; set; }
		public Int32 CurrentInstallmentIndex { get; set; }
		public Decimal FirstAmount { get; set; }
		public Decimal OtherAmount { get; set; }

		public Installments ()
		{
			this.NumberOfInstallments = 0;
			this.CurrentInstallmentIndex = 0;
			this.FirstAmount = Decimal.Zero;
			this.OtherAmount = Decimal.Zero;
		}

		public override string ToString ()
		{
			return "[Installment: "
				+ $"NumberOfInstallments={NumberOfInstallments}]"
                + $"CurrentInstallmentIndex={CurrentInstallmentIndex}"
                + $"FirstAmount={FirstAmount}; "
                + $"OtherAmount={OtherAmount}]";
		}

		public string PrettyPrint()
		{
			return "[Installment: \n"
				+ $"   NumberOfInstallments={NumberOfInstallments}]"
				+ $"\nCurrentInstallmentIndex={CurrentInstallmentIndex}"
				+ $"\n   FirstAmount={FirstAmount}; "
				+ $"\n   OtherAmount={OtherAmount}]";
		}
	
	}
}

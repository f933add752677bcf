/*
 * Holds customer, seller and invoice strings for a credit note, all starting empty so that readers
 * never meet null by default; InvoiceDate is kept as a string and is not parsed.
 */
using System;
namespace MelveDex.Domain.EFT
{
	public class CreditNoteDetails
	{
		public String CustomerSurname { get; set; }
		public String CustomerAddress { get; set; }
		public String CustomerTitle { get; set; }
		public String SellerSurname { get; set; }
		public String InvoiceSeries { get; set; }
		public String InvoiceOrder { get; set; }
		public String InvoiceDate { get; set; }

		public CreditNoteDetails ()
		{
			this.CustomerSurname = string.Empty;
			this.CustomerAddress = string.Empty;
			this.CustomerTitle = string.Empty;
			this.SellerSurname = string.Empty;
			this.InvoiceSeries = string.Empty;
			this.InvoiceOrder = string.Empty;
			this.InvoiceDate = string.Empty;
		}
	}
}

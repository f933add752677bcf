/*
 * Holds customer and tax details for a transaction as free text: name, tax id, address parts, mail
 * and tax office. The constructor sets all nine fields to empty strings, so readers can
 * concatenate or compare them without null checks unless a caller later assigns null.
 */
namespace MelveDex.Domain.EFT
{
    public class TransactionDetails
    {
        public string CustomerName { get; set; }

        public string TaxId { get; set; }

        public string HomeAddress { get; set; }

        public string District { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string Province { get; set; }

        public string Mail { get; set; }

        public string TaxOffice { get; set; }

        public TransactionDetails()
        {
            CustomerName = string.Empty;
            TaxId = string.Empty;
            HomeAddress = string.Empty;
            District = string.Empty;
            City = string.Empty;
            Country = string.Empty;
            Province = string.Empty;
            Mail = string.Empty;
            TaxOffice = string.Empty;
        }
    }
}

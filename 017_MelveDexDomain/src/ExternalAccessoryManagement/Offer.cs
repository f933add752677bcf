/*
 * Plain data holder for an offer: its type, numeric ID, SKU, description, amount and font color.
 */
namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public class Offer
    {
        public OfferType OfferType { get; set; }
        public int ID { get; set; }
        public string SKU { get; set; }
        public string Description { get; set; }
        public decimal OfferAmount { get; set; }
        public string FontColor { get; set; }
    }
}

/*
 * Reports a refund's resulting Payment with a Status and message. Only Payment is created up
 * front. Status keeps its enum default, and Message stays null until set, which prints as empty
 * text in both ToString and PrettyPrint.
 */
namespace MelveDex.Domain.ECOM
{
    public class RefundResponse
    {
        public Payment Payment { get; set; }
        public Status Status { get; set; }
        public string Message { get; set; }
        
        public RefundResponse()
        {
            Payment = new Payment();
        }
        
        public override string ToString()
        {
            return $"[RefundResponse: " +
                   $"Payment={Payment}; " +
                   $"Status={Status}; " +
                   $"Message={Message}]";
        }
        
        public string PrettyPrint()
        {
            return $"[RefundResponse: \n" +
                   $"   Payment={Payment?.PrettyPrint()}; \n" +
                   $"   Status={Status}; \n" +
                   $"   Message={Message}]";
        }
    }
}

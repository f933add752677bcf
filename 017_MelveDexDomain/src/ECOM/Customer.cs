/*
 * Identifies a customer by Name, Id and a separate PSPCustomerID, and formats them for logs. No
 * field is initialised, so any of the three may be null, and a null field prints as empty text.
 */
namespace MelveDex.Domain.ECOM
{
    public class Customer
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string PSPCustomerID { get; set; }
        
        public override string ToString()
        {
            return $"[Customer: " +
                   $"Name={Name}; " +
                   $"Id={Id}; " +
                   $"PSPCustomerID={PSPCustomerID};]";
        }
        
        public string PrettyPrint()
        {
            return "[Customer: \n" +
                   $"    Name={Name}; \n" +
                   $"    Id={Id}; \n" +
                   $"    PSPCustomerID={PSPCustomerID};]";
        }
    }
}

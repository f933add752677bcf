/*
 * A response shape that carries only a receipt object.
 */
namespace MelveDex.Plugin.Moneris.Standard
{
    public class ValidateResponse
    {
        public ValidateResponseReceipt Receipt { get; set; }
    }
}

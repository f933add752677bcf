/*
 * Declares a callback signature that receives an integer port number and a text message.
 */
namespace MelveDex.Plugin.Worldpay.Standard
{
    public delegate void EventOnMessagePort(int port, string message);
}

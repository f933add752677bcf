/*
 * Wraps the static Gateway class in instance methods. Connect always passes the fixed arguments
 * "", 0, false and 10, so callers cannot choose them.
 */
namespace MX
{
    /// <summary>
    /// Gateway
    /// </summary>
    public class GW
    {

        public bool IsConnected()
        {
            return Gateway.IsConnected();
        }

        public bool Connect()
        {
            return Gateway.Connect("", 0, false, 10);
        }
        public bool Disconnect()
        {
            return Gateway.Disconnect();
        }
    }
}

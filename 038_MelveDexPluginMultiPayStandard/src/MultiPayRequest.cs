/*
 * Mutable carrier for values RequestHandler fills from settings and payment requests. Dal unpacks
 * them into positional call arguments, and each Dal call reads only a subset of the fields.
 */
namespace MelveDex.Plugin.MultiPay.Standard
{
    internal class MultiPayRequest
    {
        /// <summary>
        /// Held in minor units: RequestHandler turns a total of 12.50 into 1250.
        /// </summary>
        public int Amount;
        public string MainIp;
        public string MainPort;
        public string ListenerStatusIp;
        public string ListenerStatusPort;
        public int TmoRev;
        public int PrintReceipt;
        public string TransactionId;
        public int CloseSession;
        
        /// <summary>
        /// TransactionId is written under the label Token.
        /// </summary>
        public override string ToString()
        {
            return "MultiPayRequest: " +
                   $"[Amount={Amount}; " + 
                   "MainIp=" + MainIp +
                   "; MainPort=" + MainPort +
                   "; ListenerStatusIp=" + ListenerStatusIp +
                   "; ListenerStatusPort=" + ListenerStatusPort +
                   "; " +
                   $"TmoRev={TmoRev}; " + 
                   $"PrintReceipt={PrintReceipt}; " +
                   "Token=" + TransactionId +
                   $"CloseSession={CloseSession}]";
        }
    }
}

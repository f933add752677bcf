/*
 * Holds one Argentea reply with every field kept as an unparsed string, and renders all of them on
 * a single line for logging.
 */
namespace MelveDex.Plugin.Argentea
{
    internal class ArgenteaResponse
    {
        public string TerminalID { get; set; }
        public string Amount { get; set; }
        public string Result { get; set; }
        public string DescriptiveInformation { get; set; }
        public string AcquirerCode { get; set; }
        public string Receipt { get; set; }
        public string BankActivationCount { get; set; }
        public string ABI { get; set; }
        public string SUM { get; set; }
        public string TransactionDescription { get; set; }

       
        /// <summary>
        /// Writes the fields in declaration order, but TransactionDescription comes after the
        /// closing bracket, so the bracketed part ends at SUM.
        /// </summary>
        public override string ToString()
        {
            return "ArgenteaResponse: " +
                   "[TerminalID=" + TerminalID +
                   "; Amount=" + Amount +
                   "; Result=" + Result +
                   "; DescriptiveInformation=" + DescriptiveInformation +
                   "; AcquirerCode=" + AcquirerCode +
                   "; Receipt=" + Receipt +
                   "; BankActivationCount=" + BankActivationCount +
                   "; ABI=" + ABI +
                   "; SUM=" + SUM +
                   "] TransactionDescription=" + TransactionDescription +
                   "; ";
        }
    }
}

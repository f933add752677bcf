// Replacement for the driver's COM interface argpay and its class: the members the plugin calls. Every string argument
// is passed by ref as in the COM type library; replies are ';'-separated strings with amounts in minor units.
namespace PAGAMENTOLib
{
    public interface argpay
    {
        void PagamentoPlus(int cashRegister, int amount, int flags, ref string transactionId, ref string response);
        void PaymentPlusTCP(int amount, ref string ip, ref string port, ref string statusIp, ref string statusPort, int socketTimeout, int flags, ref string transactionId, ref string response);
        void Refund(int cashRegister, int amount, ref string transactionId, ref string response);
        void RefundTCP(int amount, ref string ip, ref string port, ref string statusIp, ref string statusPort, int socketTimeout, int flags, ref string transactionId, ref string response);
        void StornoPlus(int cashRegister, int flags, int amount, ref string transactionId, ref string response);
        void ReversalPlusTCP(int amount, ref string ip, ref string port, ref string statusIp, ref string statusPort, int socketTimeout, int flags, ref string transactionId, ref string response);
        void RePrintReceipt(ref string response);
        void RePrintReceiptTCP(ref string ip, ref string port, ref string response);
        void RichiestaTotaliHost(int closing, int flags, ref string response);
        void GetPedInfo(ref string response);
        void Riallineamento(ref string response);
    }
}

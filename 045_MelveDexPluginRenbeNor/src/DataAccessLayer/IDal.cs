/*
 * Contract for receiving messages or sending one and awaiting the reply, plus callbacks for
 * receipts, verification state and communication errors.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RenbeNor.Contracts;
using System.Threading.Tasks;

namespace MelveDex.Plugin.RenbeNor.DataAccessLayer
{
    internal interface IDal
    {
        /// <summary>
        /// T names the expected message type, but the result is typed as the DataContract base, so
        /// callers cast.
        /// </summary>
        Task<DataContract> ReceiveAsync<T>();
        Task<DataContract> SendAndReceiveAsync<T>(DataContract requestObject);
        void SetCustomerReceipt(Receipt receipt);
        void SetMerchantReceipt(Receipt receipt);
        void VerificationRequired(VerificationType verificationType, string verificationText);
        void VerificationNotRequired();
        void ErrorCommunicatingWithMessageServer(System.Exception ex);
    }
}

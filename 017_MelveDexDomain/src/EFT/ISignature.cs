using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use ISignature to perform or cancel Signature Authorization
    /// </summary>
    public interface ISignature
    {
        /// <summary>
        /// Use this method to perform Signature operation
        /// </summary>
        /// <param name="displayText">Request that contains Signature data</param>
        /// <returns>An object that contains response data to the request</returns>
        Task<Signature> SignatureCapture(string displayText);
    }
}

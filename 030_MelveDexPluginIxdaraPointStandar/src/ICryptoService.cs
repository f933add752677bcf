// ICryptoService of the Ixdara Point plugin, which the folder lacks: the members the DAL calls to
// wrap a request in ETRANSACTION/PAYLOAD and to unwrap an ERESPONSE/PAYLOAD.
namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    public interface ICryptoService
    {
        /// <summary>Encrypts the text under the key; the ciphertext comes back as Base64.</summary>
        string EncryptSymmetric(string symmetricKey, string plainText);

        /// <summary>Decrypts Base64 ciphertext under the key; the clear bytes come back as Base64.</summary>
        string DecryptSymmetric(string symmetricKey, string cipherTextBase64);

        string ConvertBase64StringToUtf8(string base64);
    }
}

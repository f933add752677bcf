// CryptoService of the Ixdara Point plugin, which the folder lacks: the symmetric encryption of the
// terminal's encrypted mode, written from the DAL's calls. AES-256-CBC with PKCS7 padding; the key
// is the SHA-256 of the key text, the 16-byte IV goes before the ciphertext, all as Base64.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    public class CryptoService : ICryptoService
    {
        public string EncryptSymmetric(string symmetricKey, string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(symmetricKey);
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV, PaddingMode.PKCS7);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public string DecryptSymmetric(string symmetricKey, string cipherTextBase64)
        {
            var data = Convert.FromBase64String(cipherTextBase64);
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(symmetricKey);
                var clear = aes.DecryptCbc(data.Skip(16).ToArray(), data.Take(16).ToArray(), PaddingMode.PKCS7);
                return Convert.ToBase64String(clear);
            }
        }

        public string ConvertBase64StringToUtf8(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        private static byte[] DeriveKey(string symmetricKey)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(symmetricKey ?? string.Empty));
        }
    }
}

// MX.Infra.Sha2: the driver's own helper that no folder holds, written from its caller
// (Gateway.CalcMAC, the MAC of a message): the SHA-256 digest of the bytes, as Base64.
using System;
using System.Security.Cryptography;

namespace MX.Infra
{
    public static class Sha2
    {
        public static string Encrypt(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(data));
        }
    }
}

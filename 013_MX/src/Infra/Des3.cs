// MX.Infra.Des3: the driver's own helper that no folder holds, written from its caller
// (Gateway.SetKTK: the MAC key arrives encrypted under the KTK): Triple-DES (ECB, no padding) with
// the KTK as a hex key of 16 or 24 bytes, the value as hex; the clear key comes back as hex.
using System;
using System.Security.Cryptography;

namespace MX.Infra
{
    public static class Des3
    {
        public static string Decrypt(string ktk, string value)
        {
            byte[] key = Convert.FromHexString(ktk.Trim());
            byte[] data = Convert.FromHexString(value.Trim());
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = key;
                return Convert.ToHexString(des.DecryptEcb(data, PaddingMode.None));
            }
        }

        public static string Encrypt(string ktk, string value)
        {
            byte[] key = Convert.FromHexString(ktk.Trim());
            byte[] data = Convert.FromHexString(value.Trim());
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = key;
                return Convert.ToHexString(des.EncryptEcb(data, PaddingMode.None));
            }
        }
    }
}

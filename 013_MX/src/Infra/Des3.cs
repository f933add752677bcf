// MX.Infra.Des3: the driver's own helper that no folder holds, written from its caller
// (Gateway.SetKTK: the MAC key arrives encrypted under the KTK): Triple-DES (ECB, no padding) with
// the KTK as a hex key of 16 bytes (K1 K2, used as K1 K2 K1) or 24 bytes, the value as hex; the clear
// key comes back as hex.
using System;
using System.Security.Cryptography;

namespace MX.Infra
{
    public static class Des3
    {
        public static string Decrypt(string ktk, string value)
        {
            byte[] key = Key(ktk);
            byte[] data = Convert.FromHexString(value.Trim());
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = key;
                return Convert.ToHexString(des.DecryptEcb(data, PaddingMode.None));
            }
        }

        private static byte[] Key(string ktk)
        {
            byte[] key = Convert.FromHexString(ktk.Trim());
            if (key.Length == 16)
            {
                byte[] full = new byte[24];
                Array.Copy(key, 0, full, 0, 16);
                Array.Copy(key, 0, full, 16, 8);
                key = full;
            }
            return key;
        }

        public static string Encrypt(string ktk, string value)
        {
            byte[] key = Key(ktk);
            byte[] data = Convert.FromHexString(value.Trim());
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = key;
                return Convert.ToHexString(des.EncryptEcb(data, PaddingMode.None));
            }
        }
    }
}

using System;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Cryptography;
using System.Text;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// AES加解密（UTF-8密钥，PKCS7填充；向量为空时ECB模式，否则CBC模式）
    /// </summary>
    public static class AESHelper
    {
        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="data">明文</param>
        /// <param name="key">密钥（16/24/32字节）</param>
        /// <param name="iv">向量（空为ECB）</param>
        /// <param name="isHex">密文为十六进制（否则Base64）</param>
        public static string AESEncrypt(string data, string key, string iv, bool isHex)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(data);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                return isHex ? new SoapHexBinary(cipher).ToString() : Convert.ToBase64String(cipher);
            }
        }

        /// <summary>
        /// AES解密（参数同AESEncrypt）
        /// </summary>
        public static string AESDecrypt(string data, string key, string iv, bool isHex)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = isHex ? SoapHexBinary.Parse(data).Value : Convert.FromBase64String(data);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes CreateAes(string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = string.IsNullOrEmpty(iv) ? CipherMode.ECB : CipherMode.CBC;
            if (aes.Mode == CipherMode.CBC)
                aes.IV = Encoding.UTF8.GetBytes(iv);
            return aes;
        }
    }
}

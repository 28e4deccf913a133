using System.Security.Cryptography;
using System.Text;

namespace System
{
    /// <summary>
    /// 字符串加解密扩展（AES-256-CBC，程序内固定密钥，Base64）
    /// </summary>
    public static class RealEstate_Extend
    {
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("TouchCashier.RealEstate_Extend#1");
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("RealEstateExtend");

        /// <summary>
        /// 加密
        /// </summary>
        public static string ToEncrypt(this string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, IV))
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// 解密，密文无效时返回空字符串
        /// </summary>
        public static string ToDecrypt(this string value)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(value);
                using (Aes aes = Aes.Create())
                using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
            catch
            {
                return "";
            }
        }
    }
}

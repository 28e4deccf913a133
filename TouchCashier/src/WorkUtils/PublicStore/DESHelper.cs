using System;
using System.Security.Cryptography;
using System.Text;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// DES加密帮助类
    /// </summary>
    public static class DESHelper
    {
        /// <summary>
        /// 3DES加密（UTF-8，PKCS7填充），返回Base64；key为16或24字节，iv为8字节（ECB模式不使用）
        /// </summary>
        public static string Encrypt3Des(string data, string key, CipherMode mode, string iv)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = Encoding.UTF8.GetBytes(key);
                des.IV = Encoding.UTF8.GetBytes(iv);
                des.Mode = mode;
                des.Padding = PaddingMode.PKCS7;
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                using (ICryptoTransform encryptor = des.CreateEncryptor())
                {
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                }
            }
        }
    }
}

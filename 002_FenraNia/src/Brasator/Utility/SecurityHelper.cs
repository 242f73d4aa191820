using System.Security.Cryptography;
using System.Text;
using FenraNia;

namespace Brasator.Utility
{
    /// <summary>Encryption under the site's key, the setting "AesKey".</summary>
    public class SecurityHelper
    {
        /// <summary>AES-256-CBC of text as Base64, the random IV first; "" when the site has no key.</summary>
        public string AesEncrypt(string text)
        {
            string strKey = WebCore.OaGetConfig("AesKey");
            if (string.IsNullOrEmpty(strKey))
                return "";
            using Aes aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(strKey));
            return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)).ToArray());
        }
    }
}

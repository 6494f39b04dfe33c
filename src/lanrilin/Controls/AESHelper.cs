/*
 * Encrypts and decrypts strings with the Rijndael cipher in ECB mode with PKCS7 padding. Plain
 * text is UTF-8 encoded and the cipher text is carried as Base64; decryption reverses those steps.
 * The one-argument overloads pass the built-in key constant to the two-argument overloads, so text
 * must be decrypted with the same key it was encrypted with. Two further helpers shift every
 * character of a string up or down by three code units and undo each other.
 */
using System.Security.Cryptography;
using System.Text;

namespace lanrilin.Controls
{
    public class AESHelper
    {
        private const string PublicKey = "1234567890123456";
        private const string Iv = "abcdefghijklmnop";

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Encrypt(string str)
        {
            return Encrypt(str, PublicKey);
        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Decrypt(string str)
        {
            return Decrypt(str, PublicKey);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Encrypt(string str, string key)
        {
            // The key's UTF-8 bytes become the cipher key, so the string must encode to 16, 24 or
            // 32 bytes or setting Key throws; the 16-character constant gives 16 bytes.
            var rscrKey = Encoding.UTF8.GetBytes(key);
            var rscrStr = Encoding.UTF8.GetBytes(str);


            var aes = new RijndaelManaged
            {
                Key = rscrKey,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7,
                IV = Encoding.UTF8.GetBytes(Iv) //偏移量必须为16位
            };

            var encryptor = aes.CreateEncryptor();

            // A single TransformFinalBlock call pads and encrypts the whole input. PKCS7 always
            // adds at least one byte, so 5 input bytes give one 16-byte block and exactly 16 input
            // bytes give 32 bytes.
            var endata = encryptor.TransformFinalBlock(rscrStr, 0, rscrStr.Length);

            return System.Convert.ToBase64String(endata, 0, endata.Length);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="str"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Decrypt(string str, string key)
        {
            var rscrKey = Encoding.UTF8.GetBytes(key);
            // The input must be Base64 produced by Encrypt with the same key. A malformed string
            // throws FormatException, and a wrong key usually fails padding removal with a
            // CryptographicException.
            var rscrStr = System.Convert.FromBase64String(str);

            var aes = new RijndaelManaged
            {
                Key = rscrKey,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7,
                IV = Encoding.UTF8.GetBytes(Iv) //偏移量必须为16位
            };

            var decryptor = aes.CreateDecryptor();

            var strdata = decryptor.TransformFinalBlock(rscrStr, 0, rscrStr.Length);

            return Encoding.UTF8.GetString(strdata);
        }


        /// <summary>
        /// Adds 3 to each character code, so "abc" becomes "def", and StringDecoding turns it back.
        /// Convert.ToChar throws OverflowException for characters within 3 of char.MaxValue.
        /// </summary>
        public static string StringEncoding(string pwd = PublicKey)
        {
            char[] arrChar = pwd.ToCharArray();
            string strNew = "";
            for (int i = 0; i < arrChar.Length; i++)
            {
                arrChar[i] = System.Convert.ToChar(arrChar[i] + 3);
                strNew += arrChar[i].ToString();
            }
            return strNew;
        }

        /// <summary>
        /// Subtracts 3 from each character code. A character below code 3 gives a negative value,
        /// and Convert.ToChar throws on it.
        /// </summary>
        public static string StringDecoding(string pwd = PublicKey)
        {
            char[] arrChar = pwd.ToCharArray();
            string strNew = "";
            for (int i = 0; i < arrChar.Length; i++)
            {
                arrChar[i] = System.Convert.ToChar(arrChar[i] - 3);
                strNew += arrChar[i].ToString();
            }
            return strNew;
        }
    }
}

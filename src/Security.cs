/*
 * Hashes a string by applying MD5 followed by Base64 five times, feeding each Base64 result back
 * in as the next input.
 */
using System;
using System.Security.Cryptography;

namespace BELSABEX
{
    public class Security
    {
        public static string convertCode(string code)//5次转换增加安全性
        {
            for (var i = 0; i < 5; i++)
            {
                code = encryptPassword(code);
            }
            return code;
        }
        private static string encryptPassword(string xPwd)
        {
            byte[] byteArray = new byte[xPwd.Length];
            int i = 0;
            foreach (char cTemp in xPwd.ToCharArray())
            {
                // Any character above 255 switches the whole string to its UTF-8 bytes; otherwise
                // each character becomes one byte. From the second round on, the input is 24 ASCII
                // characters, so only the first round can take the UTF-8 path.
                if (cTemp > 255)
                {
                    byteArray = System.Text.Encoding.UTF8.GetBytes(xPwd);
                    break;
                }
                byteArray[i] = Convert.ToByte(cTemp);
                i = i + 1;
            }
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] md5Array = md5.ComputeHash(byteArray);
            md5.Dispose();
            return Convert.ToBase64String(md5Array);
        }
    }
}

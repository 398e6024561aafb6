/*
 * Encrypts request bytes with AES and wraps them in Base64, and reverses both steps for replies.
 * EncryptAES draws a random 8-byte salt, derives the key and IV from the password and salt with
 * MD5, and returns the salt followed by the ciphertext. DecryptAES splits that layout and rebuilds
 * the same key and IV. EncodeRequestData and DecodeRequestString add the Base64 step and, on
 * decode, the UTF-8 text conversion.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Linq;

namespace ObvoNix.Server
{
    public class URLEncode
    {
        /// <summary>
        /// Salt size in bytes. Both directions depend on it, since the decoder takes exactly this
        /// many leading bytes as salt.
        /// </summary>
        static readonly int saltLength = 8;

        /// <summary>
        /// Returns the 20-byte SHA-1 digest of the whole input.
        /// </summary>
        private static byte[] CalcDigestSHA1(byte[] inData)
        {
            SHA1Managed sha1 = new SHA1Managed();
            // ハッシュ生成
            return sha1.ComputeHash(inData);
        }

        private static byte[] EncryptAES(byte[] inData, string inPassword)
        {
            // 共通鍵前処理
            byte[] keyByte = Encoding.ASCII.GetBytes(inPassword);

            //
            // 暗号化用の資源生成
            // 

            // Salt生成
            byte[] saltByte = new byte[saltLength];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(saltByte);
            }

            // Key/IV生成
            byte[] inputByte = new byte[keyByte.Length + saltByte.Length];
            // inputByte is the password bytes followed by the salt, so a 6-character password
            // gives 14 bytes.
            Array.Copy(keyByte, inputByte, keyByte.Length);
            Array.Copy(saltByte, 0, inputByte, keyByte.Length, saltByte.Length);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The key is MD5(password + salt), 16 bytes, which matches KeySize 128.
            var md5One = md5.ComputeHash(inputByte);
#warning MD5使用
            // The IV is MD5(key + password + salt), also 16 bytes, which fits the 128-bit block.
            var md5Two = md5.ComputeHash(md5One.Concat(inputByte).ToArray());

            // AES
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.IV = md5Two;
            aes.Key = md5One;

            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                //暗号化
                byte[] outDataByte = encryptor.TransformFinalBlock(inData, 0, inData.Length);

                //Saltデータ＋暗号パディング（PKCS#7）
                var outData = (saltByte.Concat(outDataByte)).ToArray();
                // Output is the 8 salt bytes, then the padded ciphertext. A 5-byte input pads to
                // 16, giving 24 bytes.
                return outData;
            }
        }


        private static byte[] DecryptAES(byte[] inData, string inPassword)
        {
            // Input of 8 bytes or fewer holds no ciphertext, so null is returned and
            // DecodeRequestString reports failure.
            if (inData.Length <= saltLength)
            {
                return null;
            }

            // 共通鍵前処理
            byte[] keyByte = Encoding.ASCII.GetBytes(inPassword);

            //
            // 暗号化用の資源生成
            // 

            // Salt生成
            byte[] saltByte = new byte[saltLength];
            byte[] encData = new byte[inData.Length - saltLength];
            Array.Copy(inData, saltByte, saltByte.Length);
            // Salt handling and key derivation must match EncryptAES byte for byte, or the derived
            // key and IV differ and decryption fails.
            Array.Copy(inData, saltByte.Length, encData, 0, encData.Length);

            string combinedString = Encoding.ASCII.GetString(inData);

            // Key/IV生成
            byte[] inputByte = new byte[keyByte.Length + saltByte.Length];
            Array.Copy(keyByte, inputByte, keyByte.Length);
            Array.Copy(saltByte, 0, inputByte, keyByte.Length, saltByte.Length);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            var md5One = md5.ComputeHash(inputByte);
#warning MD5使用
            var md5Two = md5.ComputeHash(md5One.Concat(inputByte).ToArray());

            // AES
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.IV = md5Two;
            aes.Key = md5One;

            // Rounds the ciphertext length up to a multiple of 16 with zero bytes: 20 bytes become
            // (20+15)/16*16 = 32.
            var endata = new byte[(encData.Length + 15) / 16 * 16];
            Array.Copy(encData, endata, encData.Length);

            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                try
                {
                    // 復号
                    byte[] outDataByte = decryptor.TransformFinalBlock(endata, 0, endata.Length);

                    return outDataByte;
                }
                catch (CryptographicException)
                {
                }
                // Reached when decryption throws CryptographicException, for example on invalid
                // padding, and the caller sees null.
                return null;
            }
        }


        /// <summary>
        /// 通信リクエストで送る文字列を暗号化してエンコードならびに返します
        /// </summary>
        public static string EncodeRequestData(byte[] inData, string inPassword)
        {
            // Encrypting 5 bytes gives 24 bytes, which Base64 turns into 32 characters.
            string outEncodedRequest = System.Convert.ToBase64String(URLEncode.EncryptAES(inData, inPassword));
            return outEncodedRequest;
        }


        /// <summary>
        /// Base64エンコードならびに暗号化した文字列をデコードして返します
        /// ただしデータ部分の解析は別途行ってください
        /// </summary>
        public static bool DecodeRequestString(string inEncodedRequest, string inPassword, out string outDecodedRequest)
        {
            byte[] DecodedByte = null;
            try
            {
                // Text that is not valid Base64 makes FromBase64String throw, and that is reported
                // as false instead.
                DecodedByte = System.Convert.FromBase64String(inEncodedRequest);
            }
            catch (Exception)
            {
                outDecodedRequest = null;
                return false;
            }
            byte[] DecryptByte = URLEncode.DecryptAES(DecodedByte, inPassword);
            if (DecryptByte == null)
            {
                outDecodedRequest = null;
                return false;
            }
            // Decrypted bytes are read as UTF-8. Invalid sequences become replacement characters
            // rather than causing a failure.
            outDecodedRequest = Encoding.UTF8.GetString(DecryptByte);
            return true;
        }
    }
}

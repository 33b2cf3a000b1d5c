/*
 * Encrypts and decrypts strings with AES-256 in CBC mode, and the ciphertext travels as Base64
 * through CommonBase64Model. GenKeyFromPassword derives the key and IV from a crypto key with
 * Rfc2898DeriveBytes and a fixed salt. Encrypt and Decrypt must get the same pair.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Norvilia.Models
{
    public class CommonPasswordModel
    {
        readonly CommonBase64Model _base64Model;
        const int KKeySize = 256;
        const int KBlockSize = 128;
        /// <summary>
        /// Read by the parameterless GenKeyFromPassword, so call SetCryptokey before deriving.
        /// </summary>
        string _cryptokey = "";

        public CommonPasswordModel(CommonBase64Model base64Model)
        {
            _base64Model = base64Model;
        }

        public string Username()
        {
            return "admin";
        }

        public string Cryptokey()
        {
            return _cryptokey;
        }
        
        public void SetCryptokey(string cryptokey)
        {
            _cryptokey = cryptokey;
        }

        public void GenKeyFromPassword(out byte[] key, out byte[] iv)
        {
            GenKeyFromPassword(_cryptokey, out key, out iv);
        }

        public void GenKeyFromPassword(string cryptokey, out byte[] key, out byte[] iv)
        {
            //saltの設定
            byte[] salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
            // パスワードから共有キーと初期化ベクトルを作る
            using (var deriveBytes = new Rfc2898DeriveBytes(cryptokey, salt))
            {
                // Set this before GetBytes, since changing the count resets the derivation; a
                // different count gives a different key and IV, and existing ciphertext no longer
                // decrypts.
                deriveBytes.IterationCount = 100;
                key = deriveBytes.GetBytes(32);
                // The second GetBytes continues the same output, so the IV is derived bytes 32 to
                // 47; 32 bytes make the 256-bit key and 16 the 128-bit IV.
                iv = deriveBytes.GetBytes(16);
            }
        }

        public string Encrypt(string plaintext, byte[] key, byte[] iv)
        {
            byte[] result;
            using (var aesProvider = new AesCryptoServiceProvider())
            {
                aesProvider.BlockSize = KBlockSize;
                // KeySize comes before Key because setting KeySize clears a key already assigned.
                aesProvider.KeySize = KKeySize;
                aesProvider.Mode = CipherMode.CBC;
                aesProvider.Padding = PaddingMode.PKCS7;
                aesProvider.Key = key;
                aesProvider.IV = iv;

                // Create a encryptor to perform the stream transform.
                var encryptor = aesProvider.CreateEncryptor(aesProvider.Key, aesProvider.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plaintext);
                    }
                    // ToArray follows disposal of the writer and crypto stream, which writes the
                    // final padded block; "hello" (5 bytes) gives 16 bytes (24 Base64 characters)
                    // and 16 bytes give 32.
                    result = msEncrypt.ToArray();
                }
            }
            return _base64Model.Encode(result);
        }

        public string Decrypt(string cipherText, byte[] key, byte[] iv)
        {
            // Decode sits outside the try, so malformed Base64 throws to the caller, while a
            // decryption failure returns null.
            byte[] src = _base64Model.Decode(cipherText);
            string plaintext = null;
            try
            {
                using (var aesProvider = new AesCryptoServiceProvider())
                {
                    aesProvider.BlockSize = KBlockSize;
                    aesProvider.KeySize = KKeySize;
                    aesProvider.Mode = CipherMode.CBC;
                    aesProvider.Padding = PaddingMode.PKCS7;
                    aesProvider.Key = key;
                    aesProvider.IV = iv;

                    // Create a decryptor to perform the stream transform.
                    var decryptor = aesProvider.CreateDecryptor(aesProvider.Key, aesProvider.IV);

                    // Create the streams used for decryption.
                    using (var msDecrypt = new MemoryStream(src))
                    {
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return plaintext;
        }
    }
}

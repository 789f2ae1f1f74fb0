/*
 * Encrypts and decrypts whole byte arrays with DES, using the given key as both the key and the
 * initialization vector, so decrypting needs the same key that encrypted.
 */
using System.Security.Cryptography;

namespace Telsano.Utility {
    /// <summary>
    /// Class for cryptogram
    /// </summary>
    public class AwCryptogram {
        /// <summary>
        /// Constructor
        /// </summary>
        private AwCryptogram() {
        }

        /// <summary>
        /// Decrypting
        /// </summary>
        /// <param name="src">Source</param>
        /// <param name="key">Key</param>
        /// <returns>Decrypted target</returns>
        public static byte[] Decrypt(byte[] src, byte[] key) {
            // Create DES service provider
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // DES takes an 8-byte key and any other length makes the setter throw. The same 8
            // bytes must also fit the IV.
            des.Key = key;
            des.IV = key;

            // Create decryptor and decrypt
            ICryptoTransform desDecrypt = des.CreateDecryptor();
            // With the provider's default CBC mode and PKCS7 padding, the input must be a multiple
            // of 8 bytes and the padding is removed. A wrong key or damaged input usually throws
            // CryptographicException.
            byte[] dst = desDecrypt.TransformFinalBlock(src, 0, src.Length);
            desDecrypt.Dispose();

            return dst;
        }

        /// <summary>
        /// Encrypting
        /// </summary>
        /// <param name="src">Source</param>
        /// <param name="key">Key</param>
        /// <returns>Encrypted target</returns>
        public static byte[] Encrypt(byte[] src, byte[] key) {
            // Create DES service provider
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Key = key;
            des.IV = key;

            // Create encryptor and encrypt
            ICryptoTransform desEncrypt = des.CreateEncryptor();
            // The output is padded up to the next multiple of 8, so 5 bytes give 8 and 8 bytes
            // give 16.
            byte[] dst = desEncrypt.TransformFinalBlock(src, 0, src.Length);
            desEncrypt.Dispose();

            return dst;
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace ServerDecryption
{
    /// <summary>
    /// Symmetric (DES) encryption and decryption of text with a key text.
    /// </summary>
    public class clsDecryption
    {
        #region Variables Declaration
        /// <summary>
        /// The direction of the transform: 0 to encrypt, 1 to decrypt
        /// </summary>
        public int cse;
        #endregion

        #region Symmetric Methods

        /// <summary>
        /// Encrypts the data with the key.
        /// </summary>
        /// <param name="data">The text to encrypt.</param>
        /// <param name="key">The key text.</param>
        /// <param name="salt">The text added after the key.</param>
        /// <returns>The encrypted data as Base64 text.</returns>
        public string EncDataSym(string data, string key, string salt)
        {
            byte[] plain = Encoding.UTF8.GetBytes(data);
            return Convert.ToBase64String(Transform(plain, key, salt));
        }

        /// <summary>
        /// Decrypts Base64 data with the key.
        /// </summary>
        /// <param name="data">The Base64 text that EncDataSym returned.</param>
        /// <param name="key">The key text.</param>
        /// <param name="salt">The text added after the key.</param>
        /// <returns>The original text.</returns>
        public string DecDataSym(string data, string key, string salt)
        {
            byte[] cipher = Convert.FromBase64String(data);
            return Encoding.UTF8.GetString(Transform(cipher, key, salt));
        }

        /// <summary>
        /// Runs the DES transform that cse names, the key from bytes 0 to 7 and the IV from bytes 8 to 15
        /// of SHA-1 over the ASCII bytes of key and salt.
        /// </summary>
        /// <param name="input">The bytes to transform.</param>
        /// <param name="key">The key text.</param>
        /// <param name="salt">The text added after the key.</param>
        /// <returns>The transformed bytes.</returns>
        private byte[] Transform(byte[] input, string key, string salt)
        {
            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(Encoding.ASCII.GetBytes(key + salt));
            }
            byte[] desKey = new byte[8];
            byte[] desIV = new byte[8];
            Array.Copy(hash, 0, desKey, 0, 8);
            Array.Copy(hash, 8, desIV, 0, 8);
            using (DES des = DES.Create())
            using (ICryptoTransform transform = cse == 0 ? des.CreateEncryptor(desKey, desIV) : des.CreateDecryptor(desKey, desIV))
            {
                return transform.TransformFinalBlock(input, 0, input.Length);
            }
        }
        #endregion
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace License.Client
{
    internal static class EncryptorData
    {
        #region Métodos públicos estáticos

        /// <summary>
        /// Desencripta un texto, indicando la sal de la encriptación con la que se encriptó.
        /// </summary>
        /// <param name="text">
        /// Texto que se quiere desencriptar.
        /// </param>
        /// <param name="salt">
        /// Sal con la que se encriptó el texto.
        /// </param>
        /// <returns>
        /// Texto desencriptado.
        /// </returns>
        public static string Decrypt(this string text, string salt)
        {
            #region Variables

            var original = string.Empty;

            #endregion

            try
            {
                #region Desencriptación

                // Any exception in this block, including invalid Base64, a wrong key or bad
                // padding, ends in the catch and gives an empty string. Callers cannot tell a
                // failure from empty plaintext.
                using (var aes = new AesManaged())
                {
                    #region Clave y vector de encriptación

                    // Rfc2898DeriveBytes needs a salt of at least 8 bytes, and a null salt makes
                    // GetBytes throw. Both cases end in the catch.
                    var pdb = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(IVa, 0, IVa.Length), Encoding.UTF8.GetBytes(salt));
                    aes.Key = pdb.GetBytes(16);
                    // Decryption only succeeds for text encrypted with this same derivation, using
                    // the 16 derived bytes as both key and IV.
                    aes.IV = aes.Key;

                    #endregion

                    using (var memoryStream = new MemoryStream())
                    {
                        // The CryptoStream must be disposed before memoryStream is read, because
                        // disposing it writes the final padded block.
                        using (var cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            var ciphertextBytes = Convert.FromBase64String(text);
                            cryptoStream.Write(ciphertextBytes, 0, ciphertextBytes.Length);
                            cryptoStream.Flush();
                        }

                        // Convierte los bytes desencriptados en texto.
                        byte[] originalByte = memoryStream.ToArray();

                        original = Encoding.UTF8.GetString(originalByte, 0, originalByte.Length);
                    }
                }

                #endregion
            }
            catch (Exception)
            {
                // return empty string if there's an error.
                original = String.Empty;
            }

            return original;
        }

        #endregion

        #region Fields

        [SuppressMessage("Microsoft.Security", "CA2105:ArrayFieldsShouldNotBeReadOnly", Justification = "Reviewed. Suppression is OK here.")]
        private static readonly byte[] IVa = Encoding.UTF8.GetBytes("DECRYPTION_PASSWORD_PLACEHOLDER");

        #endregion
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace License.Client.Helpers
{
    /// <summary>
    /// Clase de utilidad para encriptar/desencriptar documentos XML.   
    /// </summary>
    internal static class Crypto
    {
        #region Fields

        /// <summary>
        /// Constante con la frase para generar la clave con la que se va a encriptar/desencriptar el documento
        /// XML.
        /// </summary>
        private const string PASSWORD = "XML_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Array de bytes con la sal para generar la clave.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2105:ArrayFieldsShouldNotBeReadOnly", Justification = "Reviewed. Suppression is OK here.")]
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// Iteraciones para la contraseña.
        /// </summary>
        private const int ITERATIONS = 10;

        #endregion

        #region Methods

        /// <summary>
        /// Encripta el elemento indicado con la contraseña.
        /// </summary>
        /// <param name="elementToEncrypt">
        /// Elemento al que se le aplicará la encriptación.
        /// </param>
        public static void EncryptWithString(XmlElement elementToEncrypt)
        {
            if (elementToEncrypt == null)
            {
                throw new ArgumentNullException("elementToEncrypt");
            }

            // Encrypt(XmlElement) already catches everything. Either way a failure leaves the
            // element unencrypted, and the caller gets no signal.
            try
            {
                // Encrypt with rijndael
                Encrypt(elementToEncrypt);
            }
            catch (Exception)
            {
                // If encryption exception
            }
        }

        /// <summary>
        /// Encripta el elemento.
        /// </summary>
        /// <param name="elementToEncrypt">
        /// Elemento que se va a encriptar.
        /// </param>
        public static void Encrypt(XmlElement elementToEncrypt)
        {
            #region Validación

            // Validación.
            if (elementToEncrypt == null)
            {
                throw new ArgumentNullException("elementToEncrypt");
            }

            #endregion

            // 1. Instantiate rijndael and encrypt the specify element
            RijndaelManaged rijndael = null;
            try
            {
                rijndael = CreateRijndael();

                // The key name is written into KeyInfo and must match the name Decrypt maps to the
                // key. Otherwise saved files cannot be decrypted.
                Encrypt(elementToEncrypt, rijndael, "45A558B0-1659-4201-B9C5-B22C27F682DB");
            }
            catch(Exception)
            {
            }
            finally
            {
                // clear the password away as soon
                // ... as we've created our initialization
                // ... vector and key.
                if (rijndael != null)
                {
                    // Runs in finally, so key material held by the algorithm is cleared even when
                    // encryption throws.
                    rijndael.Clear();
                }
            }
        }

        /// <summary>
        /// Encrypts <paramref name="elementToEncrypt"/> element with symmetric algorithm.
        /// </summary>
        /// <param name="elementToEncrypt">XMLlement to encrypt.</param>
        /// <param name="algorithm">Symmetric algorithm to use for encryption.</param>
        /// <param name="keyName">The name of the key.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Null references are checked before EncryptElement() method call")]
        public static void Encrypt(XmlElement elementToEncrypt, SymmetricAlgorithm algorithm, string keyName)
        {
            if (elementToEncrypt == null)
            {
                throw new ArgumentNullException("elementToEncrypt");
            }

            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }

            if (String.IsNullOrEmpty(keyName))
            {
                throw new ArgumentNullException("keyName");
            }

            EncryptedXml encXml = new EncryptedXml();

            // With false the whole element, tag included, is encrypted, not only its content.
            byte[] cipher = encXml.EncryptData(elementToEncrypt, algorithm, false /* content only */);

            // XmlEncElementUrl matches the element-level encryption above, so decryption restores
            // the whole element in place of EncryptedData.
            EncryptedData ed = new EncryptedData
                                   {
                                       CipherData =
                                           {
                                               CipherValue = cipher
                                           },
                                       Type = EncryptedXml.XmlEncElementUrl
                                   };

            string uri = null;

            // The URI tells EncryptedXml which algorithm to use on decryption. Aes-derived types
            // such as AesManaged are not Rijndael and reach the exception branch.
            if (algorithm is TripleDES)
            {
                uri = EncryptedXml.XmlEncTripleDESUrl;
            }
            else if (algorithm is DES)
            {
                uri = EncryptedXml.XmlEncDESUrl;
            }
            else if (algorithm is Rijndael)
            {
                switch (algorithm.KeySize)
                {
                    case 128:
                        uri = EncryptedXml.XmlEncAES128Url;
                        break;
                    case 192:
                        uri = EncryptedXml.XmlEncAES192Url;
                        break;
                    case 256:
                        uri = EncryptedXml.XmlEncAES256Url;
                        break;
                }
            }
            else
            {
                // throw exception as the algorithm is not supported;
                throw new CryptographicException(
                    "The specified algorithm is not supported for XML Encryption.");
            }

            ed.EncryptionMethod = new EncryptionMethod(uri);
            ed.KeyInfo = new KeyInfo();

            // KeyInfoName carries keyName so that AddKeyNameMapping can resolve the key when the
            // document is loaded.
            KeyInfoName keyInfoName = new KeyInfoName
                                          {
                                              Value = keyName
                                          };

            ed.KeyInfo.AddClause(keyInfoName);

            // Replace the element from the original XmlDocument object with the EncryptedData element
            EncryptedXml.ReplaceElement(elementToEncrypt, ed, false /*content only*/);
        }

        /// <summary>
        /// Desencripta el fichero XML.
        /// </summary>
        /// <param name="xmlDocument">
        /// Documento XML.
        /// </param>
        public static void Decrypt(XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
            {
                throw new ArgumentNullException("xmlDocument");
            }

            // 1. Instantiate rijndael and decrypt the document
            RijndaelManaged rijndael = null;
            try
            {
                rijndael = CreateRijndael();
                // Unlike Encrypt, exceptions propagate here to the caller once the finally has
                // cleared the algorithm.
                Decrypt(xmlDocument, rijndael, "45A558B0-1659-4201-B9C5-B22C27F682DB");
            }
            finally
            {
                // clear the password away as soon
                // ... as we've created our initialization
                // ... vector and key.
                if (rijndael != null)
                {
                    rijndael.Clear();
                }
            }
        }

        /// <summary>
        /// Decrypts XmlDocument with specified symmetric algorithm and CipherData.
        /// </summary>
        /// <param name="document">Encrypted XmlDocument.</param>
        /// <param name="algorithm">The symmetric algorithm to use for decryption.</param>
        /// <param name="keyName">The name of the key.</param>
        public static void Decrypt(XmlDocument document, SymmetricAlgorithm algorithm, string keyName)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }

            if (String.IsNullOrEmpty(keyName))
            {
                throw new ArgumentNullException("keyName");
            }

            EncryptedXml encXml = new EncryptedXml(document);

            // DecryptDocument looks up each EncryptedData's KeyName in this mapping and decrypts
            // it in place. A document with no EncryptedData is left unchanged.
            encXml.AddKeyNameMapping(keyName, algorithm);

            encXml.DecryptDocument();
        }
        #endregion

        #region Auxiliary Methods

        /// <summary>
        /// Crea un objeto de la clase RijndaelManaged para encriptación/desencriptación de texto.
        /// </summary>
        /// <returns>
        /// Objeto de tipo RijndaelManaged.
        /// </returns>
        public static RijndaelManaged CreateRijndael()
        {
            // Build the key and iv information for Rijndael
            var builder = new SecureString();

            // The constant goes through a SecureString and back to bytes. Each UTF-16 char is
            // re-encoded as UTF-8 before key derivation.
            string password = PASSWORD;
            foreach (var c in password)
            {
                builder.AppendChar(c);
            }

            byte[] securePasswordKey = Crypto.SecureStringToByteArray(builder);

            byte[][] keys = null;
            RijndaelManaged result = null;

            try
            {
                // 32 bytes of key match KeySize 256, and 16 bytes of IV match the 128-bit block
                // size.
                keys = createRijndaelKeyAndIV(securePasswordKey);

                // Create a new Rijndael object
                var rijndael = new RijndaelManaged { KeySize = 256 };

                // Get the key and IV
                rijndael.Key = keys[0];
                rijndael.IV = keys[1];

                result = rijndael;
            }
            finally
            {
                // Clear the key and iv data
                // clear the key and IV.
                if (keys != null)
                {
                    // The finally zeroes the local key and IV arrays whether or not the algorithm
                    // was created.
                    if (keys[0] != null)
                    {
                        Array.Clear(keys[0], 0, keys[0].Length);
                    }

                    if (keys[1] != null)
                    {
                        Array.Clear(keys[1], 0, keys[1].Length);
                    }
                }
            }

            // The caller owns the returned object and must Clear it. Both callers here do so in
            // finally.
            return result;
        }

        /// <summary>
        /// Create rijndael key and IV from a password-derived byte sequence.
        /// </summary>
        /// <param name="password">Password to be converted to key/IV.</param>
        /// <returns>Array of arrays where the index 0 stands for key and index 1 for the IV.</returns>
        private static byte[][] createRijndaelKeyAndIV(byte[] password)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            // Rfc2898DeriveBytes is given the bytes directly, so an empty password is rejected
            // here first.
            if (password.Length <= 0)
            {
                throw new ArgumentOutOfRangeException("password");
            }

            // Generate the key from a shared secret and initialization vector
            // key is a password derived bytes, IV is a salt value
            var pdb = new Rfc2898DeriveBytes(password, salt, ITERATIONS);

            // Create the key and IV
            byte[] key = pdb.GetBytes(32);
            // The IV is read after the key from the same stream. Swapping the two GetBytes calls
            // would change both values, and earlier files could no longer be decrypted. The same
            // password, salt and ITERATIONS always yield the same pair.
            byte[] iv = pdb.GetBytes(16);
            pdb.Reset();

            byte[][] keyIV = new byte[2][];
            keyIV[0] = key;
            keyIV[1] = iv;

            return keyIV;
        }

        /// <summary>
        /// Converts a secure string into a byte array.
        /// </summary>
        /// <param name="securePassword">
        /// Password que se quiere convertir.
        /// </param>
        /// <returns>
        /// Array de bytes con la password.
        /// </returns>
        public static byte[] SecureStringToByteArray(SecureString securePassword)
        {
            if (securePassword == null)
            {
                throw new ArgumentNullException("securePassword");
            }

            if (securePassword.Length == 0)
            {
                throw new ArgumentOutOfRangeException("securePassword");
            }

            var unmanagedString = IntPtr.Zero;
            byte[] passwordBytes = null;

            try
            {
                // SecureString.Length counts UTF-16 chars of two bytes each, so 5 chars give 10
                // bytes.
                passwordBytes = new byte[securePassword.Length * 2];
                unmanagedString = Marshal.SecureStringToCoTaskMemUnicode(securePassword);
                Marshal.Copy(unmanagedString, passwordBytes, 0, passwordBytes.Length);

                // Encoding.Convert returns a new array, so the result survives the clearing below.
                // For example, "A" takes 2 bytes in UTF-16 and 1 byte in UTF-8.
                return Encoding.Convert(Encoding.Unicode, Encoding.UTF8, passwordBytes);
            }
            finally
            {
                Marshal.ZeroFreeCoTaskMemUnicode(unmanagedString);

                // clear the intermediate byte array if it was created
                if (passwordBytes != null)
                {
                    // Clears an array by setting each element of an array to zero or null
                    Array.Clear(passwordBytes, 0, passwordBytes.Length);
                }
            }
        }

        #endregion
    }
}

using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using License.Client.Helpers;


namespace License.Client.Security
{
    /// <summary>
    /// Проверка цифровой подписи открытым ключом RSA из шаблона лицензии (CorrectLicense.PublicSign).
    /// </summary>
    internal class CorrectPublicSigner
    {
        /// <summary>
        /// Разделитель модуля и открытой экспоненты RSA в PublicSign (оба числа в шестнадцатеричном виде).
        /// </summary>
        private const char NUMBER_SEPARATOR = ':';

        /// <summary>
        /// Открытый ключ RSA.
        /// </summary>
        private readonly RSAParameters publicKey;

        /// <summary>
        /// Конструктор. Читает открытый ключ из встроенного шаблона лицензии.
        /// </summary>
        public CorrectPublicSigner()
        {
            var fileManager = new LicenseFileManager();
            var xmlDoc = LicenseFileManager.GetEmbeddedXml(Assembly.GetExecutingAssembly(), fileManager.LicenseFileNameDecrypted);
            var correctLicense = (CorrectLicense)new XmlSerializer(typeof(CorrectLicense)).Deserialize(new XmlNodeReader(xmlDoc));
            var numbers = correctLicense.PublicSign.Split(NUMBER_SEPARATOR);
            publicKey = new RSAParameters { Modulus = numbers[0].HexStringToByteArray(), Exponent = numbers[1].HexStringToByteArray() };
        }

        /// <summary>
        /// Проверка подписи данных (RSA, SHA1).
        /// </summary>
        /// <param name="data">Подписанные данные.</param>
        /// <param name="signature">Подпись.</param>
        /// <returns>true - если подпись верна</returns>
        public bool VerifySignature(byte[] data, byte[] signature)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(publicKey);
                return rsa.VerifyData(data, "SHA1", signature);
            }
        }
    }
}

/*
 * Keeps an encrypted license file beside the assembly and maps it to and from CorrectLicense. The
 * constructor sets the file names and calls Load, so a missing file is created from an embedded
 * XML template as soon as a manager is built. Load deserializes the file; if that fails, it
 * deletes the file, regenerates it and throws. Save serializes a license back to the same place
 * through XMLSerializerHelperLicense.SaveDataSecure.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Xml;
using License.Client.Helpers;


namespace License.Client.Security
{
    internal class LicenseFileManager
    {
        #region Свойства

		/// <summary>
		/// Название файла лицензии
		/// </summary>
		public string LicenseFileName { get; private set; }

		/// <summary>
		/// Имя файла с открытой лицензией
		/// </summary>
		public string LicenseFileNameDecrypted { get; private set; }
        #endregion

		/// <summary>
		/// Suffix of the encrypted file name, giving "license.correct"; it is also swapped out to
		/// form the name of the embedded template.
		/// </summary>
		private string License = ".correct";

        #region Конструктор
		/// <summary>
		/// Конструктор. Инициализирует имена файлов лицензии
		/// и вызывает метод загрузки файлов лицензии.
		/// </summary>
		public LicenseFileManager()
        {
            //загружаем из файлов
		    LicenseFileName = "license" + License;
            // Gives "license.decrypted", which is used only as the embedded resource name of the
            // template.
            LicenseFileNameDecrypted = LicenseFileName.Replace(License, ".decrypted");
			var fileInfo = new FileInfo(this.GetType().Assembly.Location);
			var assemblyDirectory = fileInfo.DirectoryName;
			// The loaded result is discarded. The call ensures the file exists and makes
			// construction throw when the file cannot be read.
			this.Load(assemblyDirectory);
		}
        #endregion

        /// <summary>
        /// Метод для инициализации лицензии из файлов
        /// </summary>
		public CorrectLicense Load(string directory)
        {
			// A null directory returns null, which callers such as GetActivationStatus check for.
			if (directory != null)
			{
				try
				{
				    var endryptedPath = Path.Combine(directory, LicenseFileName);
				    if (!File.Exists(endryptedPath))
				    {
				        CreateCryptFile(directory);
				    }
				    CorrectLicense correctLicense;
				    try
				    {
				        correctLicense = XMLSerializerHelperLicense.LoadDataFromString<CorrectLicense>(endryptedPath);
				    }
				    catch (Exception)
				    {
				        File.Delete(endryptedPath);
				        CreateCryptFile(directory);
				        // Caught by the enclosing catch, so callers see the generic message below
				        // instead of this one.
				        throw new Exception("Невозможно прочитать файл лицензии. Лицензия была сброшена. Активируйте повторно.");
				    }
                    return correctLicense;
					}
				catch (Exception)
                {
                    throw new Exception("Файл лицензии не существует, неверный или не доступен для записи. Файл должен находиться рядом с приложением и называться " + LicenseFileName);
                }
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Создание шифрованного файла лицензии рядом с приложением
        /// </summary>
        /// <param name="directoryName"></param>
        private void CreateCryptFile(string directoryName)
        {
            //читаем файл из ресурсов
            var xmlDoc = new XmlDocument { PreserveWhitespace = true };
            // The template resource is looked up as "<assembly name>.license.decrypted".
            xmlDoc = GetEmbeddedXml(Assembly.GetExecutingAssembly(), LicenseFileNameDecrypted);
            var lpszPassword = new SecureString();
            foreach (var c in this.License)
            {
                lpszPassword.AppendChar(c);
            }
            //шифруем содержимое
            Crypto.EncryptWithString(xmlDoc.DocumentElement);
            // The document element is encrypted in place before the document is saved under the
            // encrypted file name.
            xmlDoc.Save(Path.Combine(directoryName, LicenseFileName));
        }

        /// <summary>
        /// Получить XML файл с ресурсов
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static XmlDocument GetEmbeddedXml(Assembly assembly, string fileName)
        {
            using (Stream stream = GetEmbeddedFile(assembly, fileName))
            {
                using (XmlTextReader reader = new XmlTextReader(stream))
                {
                    // With no resolver, external DTDs and entities referenced by the resource are
                    // not fetched.
                    reader.XmlResolver = null;
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);
                    return doc;
                }
            }
        }

        /// <summary>
        /// Получить файл с ресурсов
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static Stream GetEmbeddedFile(Assembly assembly, string fileName)
        {
            var assemblyName = assembly.GetName().Name;
            // The resource is read from the assembly loaded by this simple name.
            var embeddedAssembly = Assembly.Load(assemblyName);
            var stream = embeddedAssembly.GetManifestResourceStream(String.Format("{0}.{1}", assemblyName, fileName));
            if (stream == null)
                throw new Exception(
                    String.Format("Невозможно найти внутренний ресурс '{0}' в сборке '{1}'", fileName, assemblyName));
            return stream;
        }


	    /// <summary>
	    /// Сериализация данных в зашифрованный файл лицензий
	    /// </summary>
	    public void Save(CorrectLicense correctLicense)
	    {
	        // A null license is silently ignored.
	        if (correctLicense == null)
	            return;
			//файлы лицензий будут лежать рядом с exe
	        var licencingDir = new FileInfo(this.GetType().Assembly.Location).DirectoryName;
	        if (licencingDir != null)
	        {
	            var pathToFile = Path.Combine(licencingDir, LicenseFileName);
	            try
	            {
	                XMLSerializerHelperLicense.SaveDataSecure(pathToFile, correctLicense);
	            }
	            catch (Exception ex)
	            {
	                // The cause survives only as message text.
	                throw new Exception(String.Format("Ошибка при сохранении данных лицензирования\n{0}", ex.Message));
	            }
	        }
	    }
    }
}

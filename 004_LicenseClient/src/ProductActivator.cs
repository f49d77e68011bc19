/*
 * Activates the product by checking the shape of a product key against an application name and
 * getting a signed edition, either from a license server over HTTP (online) or from the caller
 * (offline). The signature is verified through PublicLicenseProcessor against this machine's
 * activation code, and the key, signature and edition are then saved or cleared through
 * LicenseFileManager. GetActivationStatus loads the license file beside the assembly into
 * correctLicense and fills in the activation code and the activated flag. IsActivated reads that
 * same field and Dispose writes it back, so GetActivationStatus must run before either of them has
 * anything to work on.
 */
using System;
using System.Globalization;
using System.IO;
using License.Client.Entities;
using License.Client.Helpers;
using License.Client.Security;
using System.Net;

namespace License.Client
{
	/// <summary>
	/// Класс для активации программного обеспечения.
	/// </summary>
	public class ProductActivator : IDisposable
	{
		/// <summary>
		/// Stays null if its construction throws, because the constructor discards the exception;
		/// only IsActivated checks for null before using it.
		/// </summary>
		private readonly PublicLicenseProcessor licenseProcessor;
		/// <summary>
		/// Set only by GetActivationStatus; Dispose saves it back when it is non-null.
		/// </summary>
		private CorrectLicense correctLicense;

	    public ProductActivator()
		{
			try
			{
				this.licenseProcessor = new PublicLicenseProcessor();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Получить статус активации (серийный номер, код регистрации...)
		/// </summary>
		/// <returns></returns>
		public CorrectLicense GetActivationStatus()
		{
			try
			{
				// The license file is looked for in the directory of the assembly that defines
				// this type, the same place LicenseFileManager.Save writes to.
				var dirLicensingFile = new FileInfo(GetType().Assembly.Location).DirectoryName;
			    var fileManager = new LicenseFileManager();
			    // Load creates the encrypted file from the embedded template when it is missing
			    // and throws when it cannot be read; the rethrow below passes those exceptions up
			    // unchanged.
			    correctLicense = fileManager.Load(dirLicensingFile);

                if (correctLicense == null)
                    throw new Exception(Properties.Resources.ErrorLoadingLicense);

                // не активирован
                var file = new FileInfo(Path.Combine(dirLicensingFile, fileManager.LicenseFileName));
				// A zero-length file means not activated: the license is returned without an
				// activation code and without setting the activated flag.
				var length = file.Length;
				if (length == 0)
					return correctLicense;

				// Filled from PublicLicenseProcessor, so the value comes from this machine's
				// hardware.
				correctLicense.ActivationCode = this.GetActivationCode();

                // The stored serial number and signature are verified again on every call. When
                // the check fails, IsActivated keeps whatever value was loaded from the file.
                if (this.IsActivated())
                    correctLicense.IsActivated = true;

                return correctLicense;
			}
			catch (Exception)
			{
			    throw;
			}
		}

		/// <summary>
		/// Активация предварительно заблокированного ключа
		/// </summary>
		/// <param name="productKey"></param>
/// <param name="error"></param>
		/// <returns></returns>
        public bool ActivateOffline(string productKey, string app, string sign, int versionMajor, int versionMinor, out string error, ref ProductEdition productEdition)
        {
            // Stays null on success; every failure path sets a message.
            error = null;

            try
            {
                // провеяем серийный номер
                if (!this.ValidateSerialNumber(productKey, app, ref error))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(sign))
                {
                    error = "Пустая цифровая подпись";
                    return false;
                }

                if (versionMajor <= 0)
                {
                    error = "Неверная версия приложения";
                }

                // подпись редакции продукта
                var productEdit = ((byte)productEdition).ToString(CultureInfo.InvariantCulture);

                var converted = new CorrectSign() { ProductEdition = productEdit, Sign = sign };

                bool activated = false;
                // The method's result and activated are the same value, so a false result falls
                // through to the final return false.
                if (this.ValidateAndSave(productKey, ref error, ref productEdition, converted, out activated))
                    return activated;
                
            }            
            catch (Exception)
            {                
                // Every exception, including the one ValidateAndSave throws when the edition
                // cannot be decoded, is reported with this one fixed message.
                error = "Ошибка активации по телефону. Обратитсь к администратору";
                return false;
            }

            return false;
        }
                

        /// <summary>
		/// Активация программного обеспечения (онлайн активация)
		/// </summary>
		/// <param name="productKey">Ключ продукта (серийный номер)</param>
		/// <param name="error">Описывает причину отказа в регистрации.</param>
		/// <returns>true - если активация прошла успешно. false - если возникла ошибка</returns>
        public bool ActivateOnline(string productKey, string app, string url, int versionMajor, int versionMinor, out string error, ref ProductEdition productEdition)
		{
		    error = null;
			try
			{
			    // провеяем серийный номер
			    if (!this.ValidateSerialNumber(productKey, app, ref error))
			        return false;                

				// проверим есть ли ссылка на сервер
				if (string.IsNullOrEmpty(url))
				{
					error = Properties.Resources.LicenseServerInvalidUrl;
					return false;
				}

			    // A trailing slash is trimmed from the base address, so a base with or without a
			    // final '/' gives the same request path. The key is sent upper-cased, together
			    // with this machine's activation code, its local IP and the version numbers.
			    url = url.TrimEnd('/') +
                    string.Format("/api/apiproductkey/get?key={0}&activationCode={1}&ip={2}&app={3}&verMaj={4}&verMin={5}", 
                    productKey.ToUpper(), GetActivationCode(), NetworkHelper.GetLocalIp(), app, versionMajor, versionMinor);
                var request = WebRequest.Create(url) as HttpWebRequest;
				if (request != null)
				{
					try
					{
						// Timeout is in milliseconds, so this is 100 seconds.
						request.Timeout = 100000;
						
						// GetResponse throws a WebException for non-success HTTP statuses; those
						// are handled in the catch below.
						var response = request.GetResponse();
					    var reader = new StreamReader(response.GetResponseStream());

					    var result = reader.ReadToEnd();

					    var js = new System.Web.Script.Serialization.JavaScriptSerializer();
                        // The body is expected to be JSON carrying Sign and ProductEdition, which
                        // go into CorrectSign.
                        var converted = js.Deserialize<CorrectSign>(result);

						// если сервер вернул не корректную лицензию
						if (converted == null || string.IsNullOrEmpty(converted.Sign) || string.IsNullOrEmpty(converted.ProductEdition))
                            error = Properties.Resources.ErrorActivation;
					    else
					    {
                            bool activated = false;                            
                            if (this.ValidateAndSave(productKey, ref error, ref productEdition, converted, out activated))
                                return activated;
					    }
					}
					catch (WebException ex)
					{
						// Only protocol errors get a specific message. For 404 the server's
						// response body becomes the error text; other statuses get the
						// access-error text plus the exception message. Timeouts and connection
						// failures return false with error still null.
						if (ex.Status == WebExceptionStatus.ProtocolError)
						{
							var response = ex.Response as HttpWebResponse;
							if (response != null)
							{
								if (response.StatusCode != HttpStatusCode.NotFound)
								{
									error = Properties.Resources.ErrorLicenseServerAccess + ".\n" + ex.Message;
								}
								else
								{
									try
									{
										using (var stream = response.GetResponseStream())
										{
											if (stream != null)
											{
												using (var sr = new StreamReader(stream))
												{
													error = sr.ReadToEnd();
												}
											}
										}
									}
									catch (WebException e)
									{
										// This exception is not handled by the sibling catch
										// below. It reaches the outer catch, which replaces it
										// with the access-error text.
										throw new Exception(e.Message);
									}
								}
							}
						}
					    return false;
					}
					catch (Exception ex)
					{
						// Also receives the exception ValidateAndSave throws when the edition
						// cannot be decoded.
						error = ex.Message;
						return false;
					}
				}
			}
			catch (Exception)
			{
				// Covers failures before the request is sent, such as building the URL or getting
				// the activation code.
				error = Properties.Resources.ErrorLicenseServerAccess;
			}

            return false;
		}

        /// <summary>
        /// Decrypts the edition using the signature as the key, verifies the key, activation code
        /// and edition signature, then saves the license on success or clears it through Deactivate
        /// on a clean failure. When ValidateProductKey reports an error, nothing is written and the
        /// result is false. The return value always equals activated.
        /// </summary>
        private bool ValidateAndSave(string productKey, ref string error, ref ProductEdition productEdition, CorrectSign converted, out bool activated)
        {
            activated = false;
            byte ed = 0;
            string decryptedEdition;
            try
            {
                var encryppted = converted.ProductEdition;
                decryptedEdition = EncryptorData.Decrypt(encryppted, converted.Sign);
                // Any byte is cast, even one with no named member; text that is not a byte leaves
                // the caller's edition in place.
                if (byte.TryParse(decryptedEdition, out ed))
                    productEdition = (ProductEdition)ed;
            }
            catch (Exception)
            {
                // Callers catch this: ActivateOffline with its fixed message, ActivateOnline by
                // passing on this message.
                throw new Exception("Ошибка определения типа лицензии");
            }

            // Все проверки пройдены верно, можно писать лицензию
            var valid = licenseProcessor.ValidateProductKey(productKey, converted.Sign, productEdition, out error);

            // ValidateProductKey fills error only when an argument is empty or verification
            // throws. A plain signature mismatch leaves error empty, and that case leads to
            // Deactivate.
            if (string.IsNullOrEmpty(error))
            {
                if (valid)
                {
                    this.SaveData(productKey, converted.Sign, productEdition);
                }
                else
                {
                    this.Deactivate();
                }

                activated = valid;
            }

            return activated;
        }

        /// <summary>
        /// Проверка серийного номера
        /// </summary>
        /// <param name="productKey"></param>
        /// <param name="app"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool ValidateSerialNumber(string productKey, string app, ref string error)
        {
            // A valid key is exactly 42 characters split by dashes into seven groups, whose last
            // group is the application name. Six dashes leave 36 characters, so for example six
            // 5-character groups leave 6 characters for the application part.
            if (string.IsNullOrEmpty(productKey) || productKey.Length != 42)
            {
                error = Properties.Resources.InvalidSerialNumber;
                return false;
            }

            try
            {
                string appInSN;

                // check app
                var splitted = productKey.Split('-');
                if (splitted.Length != 7)
                {
                    error = Properties.Resources.InvalidSerialNumber;
                    return false;
                }
                
                appInSN = splitted[splitted.Length - 1];
                

                // The comparison ignores case and surrounding whitespace of the last group only.
                if (string.IsNullOrEmpty(appInSN) || string.Compare(appInSN.Trim(), app, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    error = Properties.Resources.InvalidSerialNumber;
                    return false;
                }                
            }
            catch (Exception)
            {
                error = Properties.Resources.InvalidSerialNumber;
                return false;
            }
            
            return true;
        }


		/// <summary>
		/// Деактивация
		/// </summary>
		public void Deactivate()
		{
            // Works on a freshly loaded copy, not on correctLicense, so the field keeps its
            // earlier values until GetActivationStatus runs again.
            var dirLicensingFile = new FileInfo(GetType().Assembly.Location).DirectoryName;
			var fileManager = new LicenseFileManager();
			var licence = fileManager.Load(dirLicensingFile);
            if(licence != null)
            {
                licence.Sign = string.Empty;
                licence.SerialNumber = string.Empty;
                licence.LicenseEdition = string.Empty;
            }
			// Save ignores null, so nothing is written when Load returned null.
			fileManager.Save(licence);
		}

        /// <summary>
        /// Сохранить данные
        /// </summary>
        /// <param name="productKey"></param>
        /// <param name="productsign"></param>
        /// <param name="productEdition"></param>
        private void SaveData(string productKey, string productsign, ProductEdition productEdition)
        {
            // Empty strings also cause ArgumentNullException, not just null.
            if (string.IsNullOrEmpty(productKey))
                throw new ArgumentNullException("productKey");

            if (string.IsNullOrEmpty(productsign))
                throw new ArgumentNullException("productsign");

		    var fileManager = new LicenseFileManager();
            var dirLicensingFile = new FileInfo(GetType().Assembly.Location).DirectoryName;
			// The license is reloaded from disk so that fields other than the three set here keep
			// their stored values.
			var correctLicense = fileManager.Load(dirLicensingFile);
			correctLicense.SerialNumber = productKey;
			correctLicense.Sign = productsign;
            var edition = (byte)productEdition;
            // Stored as the edition's decimal byte number, e.g. Enterprise is saved as "16".
            correctLicense.LicenseEdition = edition.ToString(CultureInfo.InvariantCulture);
            
            fileManager.Save(correctLicense);
        }

		/// <summary>
		/// Получить код активации
		/// </summary>
		/// <returns></returns>
		private string GetActivationCode()
		{
            return this.licenseProcessor.GetActivationCode();
		}

		/// <summary>
		/// Активирован ли программный продукт
		/// </summary>
		/// <returns></returns>
		private bool IsActivated()
		{
            try
            {
                // False until GetActivationStatus has loaded a license, or when the processor
                // could not be created.
                if (this.correctLicense == null || this.licenseProcessor == null)
                    return false;

                string error;
                if (!string.IsNullOrEmpty(this.correctLicense.SerialNumber) &&
                    !string.IsNullOrEmpty(this.correctLicense.Sign))
                {
                    var res = this.licenseProcessor.ValidateProductKey(this.correctLicense.SerialNumber, this.correctLicense.Sign, this.correctLicense.ProductEdition, out error);

                    // An error reported by the processor counts as not activated, even if res is
                    // true.
                    if (!string.IsNullOrEmpty(error))
                        return false;

                    return res;
                }
                return false;
            }
            catch (Exception)
            {
                // Any exception during the check means not activated.
                return false;
            }
		}

		public void Dispose()
		{
		    // Writes back the loaded license together with the ActivationCode and IsActivated
		    // values set by GetActivationStatus.
		    if (this.correctLicense != null)
		           new LicenseFileManager().Save(this.correctLicense);
		}
	}

    /// <summary>
    /// The byte value of an edition, not its name, is part of the signed message and the stored
    /// text. Changing a number therefore breaks existing signatures and license files.
    /// </summary>
    public enum ProductEdition : byte
    {
        [Enum(Name = "Ошибка")]
        Invalid = 0,

        [Enum(Name = "Базовая")]
        Basic = 2,

        [Enum(Name = "Стандартная")]
        Standart = 4,

        [Enum(Name = "Профессиональная")]
        Professional = 8,

        [Enum(Name = "Корпоративная")]
        Enterprise = 16,

        [Enum(Name = "Сервер")]
        ServerSmall = 32
    }

}

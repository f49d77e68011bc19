/*
 * Verifies hex-encoded signatures with CorrectPublicSigner against messages built from this
 * machine's activation code. Three message forms are used: the activation code alone, the code
 * plus "-" and the edition number, and the key, code and edition joined by ":". Each check
 * computes the activation code again through HardwareHelper. Failures come back as false or
 * ProductEdition.Invalid, with any explanation in the out error.
 */
using System;
using System.Globalization;
using System.Text;
using License.Client.Helpers;


namespace License.Client.Security
{
    /// <summary>
    /// Класс для обработки информации о лицензии и проверки ключей продуктов.
    /// </summary>
    internal class PublicLicenseProcessor
    {
        /// <summary>
        /// Получить код активации.
        /// </summary>
        /// <returns></returns>
        public string GetActivationCode()
        {
			// A new helper is created on every call, so nothing is cached between checks.
			var hwManager = new HardwareHelper();
			var activationKey = hwManager.GenerateActivationKey();
	        return activationKey;
        }

        /// <summary>
        /// Проверка подписи для имени компьютера.
        /// </summary>
        /// <returns>true - если проверка прошла успешно</returns>
        public bool ValidateHardwareId(string productSign, out string error)
        {
			error = null;

	        if (string.IsNullOrEmpty(productSign))
	        {
		        error = "Пустая цифровая подпись";
		        return false;
	        }
             
            try
            {
                var publicSigner = new CorrectPublicSigner();

                try
                {
                    byte[] sign = null;
                    string hw = this.GetActivationCode();
					sign = productSign.HexStringToByteArray();
                    // The message is the UTF-8 bytes of the activation code. Bad hex or a verifier
                    // exception returns false with error still null.
                    return publicSigner.VerifySignature(Encoding.UTF8.GetBytes(hw), sign);
                }
                catch (Exception)
                {
                    return false;
                }
	           
            }
            catch (Exception ex)
            {
	            error = ex.Message;
				return false;
            }            
        }


		/// <summary>
		/// Проверка подписи для имени компьютера.
		/// </summary>
		/// <returns>true - если проверка прошла успешно</returns>
		public bool ValidateHardwareIdWithEdition(ProductEdition productEdition, string productSign, out string error)
		{
            if (string.IsNullOrEmpty(productSign))
            {
                error = "Пустая цифровая подпись";
                return false;
            }

            error = null;
            bool productCodeIsValid = false;
            try
            {
                var publicSigner = new CorrectPublicSigner();

                try
                {
                    byte[] sign = null;
                    // For Professional the message is the activation code followed by "-8".
                    string transactionString = this.GetActivationCode() + "-" + (byte)productEdition;
                    sign = productSign.HexStringToByteArray();
                    productCodeIsValid = publicSigner.VerifySignature(Encoding.UTF8.GetBytes(transactionString), sign);
                }
                catch (Exception)
                {
                    // Returns here even though the outer catch also exists, so only failures
                    // outside this block reach it.
                    error = "Ошибка проверки подписи";
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Falls through and returns productCodeIsValid, which is still false.
                error = ex.Message;
            }

		    return productCodeIsValid;
		}


        /// <summary>
        /// Проверка подписи для имени компьютера. и определяется тип редакции по подписи
        /// </summary>
        /// <returns>true - если проверка прошла успешно</returns>
        public ProductEdition ValidateHardwareIdAndDetectEdition(string productSign, out string error)
        {
            error = null;
            ProductEdition productEdition = ProductEdition.Invalid;

            if (string.IsNullOrEmpty(productSign))
            {
                error = "Пустая цифровая подпись";
                return productEdition;
            }           

            try
            {
                var publicSigner = new CorrectPublicSigner();

                // Tries each edition in declaration order, starting with Invalid, and returns the
                // first that verifies. A match on Invalid cannot be told apart from no match.
                foreach (ProductEdition edition in Enum.GetValues(typeof(ProductEdition)))
                {
                    var productCodeIsValid = false;
                    try
                    {
                        byte[] sign = null;
                        // The activation code and the hex signature are recomputed on every
                        // iteration.
                        string transactionString = this.GetActivationCode() + "-" + (byte)edition;
                        sign = productSign.HexStringToByteArray();

                        productCodeIsValid = publicSigner.VerifySignature(Encoding.UTF8.GetBytes(transactionString), sign);
                    }
                    catch (Exception)
                    {
                        productCodeIsValid = false;
                    }

                    if (productCodeIsValid)
                    {
                        productEdition = edition;
                        return productEdition;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }


            return ProductEdition.Invalid;            
        }

       
        /// <summary>
        /// Проверка подписи для серийного номера.
        /// </summary>
        /// <param name="productKey">Ключ продукта (серийный номер).</param>
        /// <param name="productSign"></param>
        /// <param name="error"></param>
        /// <returns>true - если проверка прошла успешно</returns>
        public bool ValidateProductKey(string productKey, string productSign, ProductEdition productEdition, out string error)
        {
            error = null;

            if (string.IsNullOrEmpty(productKey))
            {
                error = "Пустой серийный номер";
                return false;
            }

            if (string.IsNullOrEmpty(productSign))
            {
                error = "Пустая цифровая подпись";
                return false;
            }
            
            try
            {
                var publicSigner = new CorrectPublicSigner();
            
                var edit = (byte)productEdition;

                byte[] sign = null;
                // With key K, code C and Enterprise, the message is "K:C:16"; the edition number
                // is written with the invariant culture.
                var transactionString = productKey + ":" + this.GetActivationCode() + ":" + edit.ToString(CultureInfo.InvariantCulture);

                try
                {
                    sign = productSign.HexStringToByteArray();
                }
                catch (Exception)
                {

                    // Bad hex returns false with error null. ProductActivator.ValidateAndSave
                    // treats that as a clean mismatch and calls Deactivate.
                    return false;
                }
                
                return publicSigner.VerifySignature(Encoding.UTF8.GetBytes(transactionString), sign);

            }
            catch (Exception ex)
            {
                // Only exceptions from building the signer, the message or the verification land
                // here.
                error = ex.Message;
                return false;
            }

            
        }

    }
}

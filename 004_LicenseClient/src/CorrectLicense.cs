using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace License.Client
{
    /// <summary>
    /// XML root of the license file. ActivationCode and IsActivated carry XmlIgnore, so they are
    /// never written to or read from the file and must be set at run time.
    /// </summary>
    [XmlRoot(ElementName = "CorrectLicense")]
    public class CorrectLicense
    {
        #region Fields


        /// <summary>
        /// Código de activación o de instalación de la licencia. Cadena resultado de realizar un hash sobre el código de la cpu, el número de serie del disco duro primario y la ruta del
        /// ejecutable del producto.
        /// </summary>
        [XmlIgnore]
        public string ActivationCode { get; set; }

        /// <summary>
        /// Indica si el producto se ha activado o no.
        /// </summary>
        [XmlIgnore]
        public bool IsActivated { get; set; }

        /// <summary>
        /// Número de serie del producto.
        /// </summary>
        [XmlElement(ElementName = "SerialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Firma del producto.
        /// </summary>
        [XmlElement(ElementName = "Sign")]
        public string Sign { get; set; }

        /// <summary>
        /// Cadena de caracteres con la que se identifica la edición del producto. El valor se define al configurar las características del producto y nunca puede ser menor o igual a cero.
        /// </summary>
        [XmlElement(ElementName = "LicenseEdition")]
        public string LicenseEdition { get; set; }

        /// <summary>
        /// Edición del producto obtenida a partir de LicenseEdition.
        /// </summary>
        [XmlElement(ElementName = "ProductEdition")]
        public ProductEdition ProductEdition
        {
            get
            {
                var edition = (byte)0;

                // Every failure returns Invalid. TryParse reports failure through its result, and
                // the catch handles anything else.
                try
                {
                    // TryParse fails on null, empty or non-numeric text and on values above 255. A
                    // byte that parses is cast even if no ProductEdition member has that value.
                    if (byte.TryParse(LicenseEdition, out edition))
                    {
                        return (ProductEdition)edition;
                    }

                    return ProductEdition.Invalid;
                }
                catch (Exception)
                {
                    return ProductEdition.Invalid;
                }
            }
        }

        /// <summary>
        /// Tamaño de la firma del programa.
        /// </summary>
        [XmlElement(ElementName = "SignatureLength")]
        public int SignatureLength { get; set; }

        /// <summary>
        /// Firma pública. Clave pública del RSA y exponente público del RSA separados por NUMBER_SEPARATOR.
        /// </summary>
        [XmlElement(ElementName = "PublicSign")]
        public string PublicSign { get; set; }

        #endregion
    }
}

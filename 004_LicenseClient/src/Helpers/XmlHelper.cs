using System.IO;
using System.Xml;

namespace License.Client.Helpers
{
    /// <summary>
    /// Helper for xml generation and management.
    /// </summary>
    internal static class XmlHelper
    {
        #region Methods

        /// <summary>
        /// Obtiene el documento xml como una cadena.
        /// </summary>
        /// <param name="myxml">
        /// XmlDocument que se quiere pasar a cadena.
        /// </param>
        /// <returns>
        /// Documento XML en una cadena.
        /// </returns>
        public static string GetXmlAsString(this XmlDocument myxml)
        {
            var sw = new StringWriter();
            var xtw = new XmlTextWriter(sw);
            // No formatting is added. Line breaks come only from whitespace nodes kept in the
            // document.
            myxml.WriteTo(xtw);

            var result = sw.ToString();
            return result;
        }

        #endregion
    }
}

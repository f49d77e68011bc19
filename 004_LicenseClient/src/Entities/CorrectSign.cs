namespace License.Client.Entities
{
    /// <summary>
    /// Firma del producto.
    /// </summary>
    public class CorrectSign
    {
        #region Propiedades

        /// <summary>
        /// Edición del producto.
        /// </summary>
        public string ProductEdition { get; set; }

        /// <summary>
        /// Firma.
        /// </summary>
        public string Sign { get; set; }

        #endregion
    }
}

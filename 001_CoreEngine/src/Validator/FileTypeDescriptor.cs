namespace CoreEngine.Validator
{
    /// <summary>
    /// Описание типа файла
    /// </summary>
    public class FileTypeDescriptor
    {
        /// <summary>
        /// Тип файла
        /// </summary>
        public FileType FileType { get; set; }

        /// <summary>
        /// Расширение без точки
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// MIME-тип
        /// </summary>
        public string MimeType { get; set; }
    }
}

/*
 * Works out a file's type from a stream's first bytes, or a MIME type from a file name, using one
 * table of leading byte sequences paired with type, extension and MIME type. Table order matters,
 * because the first matching entry wins.
 */
using System;
using System.IO;
using System.Linq;

namespace CoreEngine.Validator
{
    /// <summary>
    /// Определение типа файла по его содержимому
    /// </summary>
    public static class MimeValidator
    {
        /// <summary>
        /// Первые байты файла, тип, расширение и MIME-тип
        /// </summary>
        private static readonly Tuple<byte[], FileType, string, string>[] Signatures =
        {
            Tuple.Create(new byte[] { 0xFF, 0xD8, 0xFF }, FileType.Image, "jpg", "image/jpeg"),
            Tuple.Create(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, FileType.Image, "png", "image/png"),
            Tuple.Create(new byte[] { 0x42, 0x4D }, FileType.Image, "bmp", "image/bmp"),
            Tuple.Create(new byte[] { 0x47, 0x49, 0x46, 0x38 }, FileType.Image, "gif", "image/gif"),
            Tuple.Create(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, FileType.Tiff, "tiff", "image/tiff"),
            Tuple.Create(new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, FileType.Tiff, "tiff", "image/tiff"),
            Tuple.Create(new byte[] { 0x25, 0x50, 0x44, 0x46 }, FileType.Pdf, "pdf", "application/pdf"),
            Tuple.Create(new byte[] { 0x50, 0x4B, 0x03, 0x04 }, FileType.Archive, "zip", "application/zip"),
            Tuple.Create(new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07 }, FileType.Archive, "rar", "application/x-rar-compressed")
        };

        /// <summary>
        /// Определяет тип по первым байтам потока; неизвестное содержимое дает Unknown без расширения
        /// </summary>
        public static FileTypeDescriptor GetFileTypeBy(Stream stream)
        {
            // Eight bytes cover the longest sequence in the table.
            var header = new byte[8];
            // read is the count actually returned; the stream is left just after those bytes and
            // is not rewound.
            var read = stream.Read(header, 0, header.Length);
            // An entry can match only if at least its own length was read. For example, with 3
            // bytes read, only the entries of 2 or 3 bytes are tried.
            var signature = Signatures.FirstOrDefault(s => read >= s.Item1.Length && header.Take(s.Item1.Length).SequenceEqual(s.Item1));
            if (signature == null)
                return new FileTypeDescriptor { FileType = FileType.Unknown };
            return new FileTypeDescriptor { FileType = signature.Item2, Extension = signature.Item3, MimeType = signature.Item4 };
        }

        /// <summary>
        /// MIME-тип по расширению имени файла
        /// </summary>
        public static string GetMimeByFileName(string fileName)
        {
            // "photo.JPEG" gives ".JPEG", which becomes "jpeg" after the dot is trimmed and the
            // case is lowered.
            var extension = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            // Aliases map to the table's spelling: "jpeg" becomes "jpg" and "tif" becomes "tiff".
            // So "scan.tif" finds the first tiff entry and yields "image/tiff".
            extension = extension == "jpeg" ? "jpg" : extension == "tif" ? "tiff" : extension;
            var signature = Signatures.FirstOrDefault(s => s.Item3 == extension);
            // Extensions not in the table, such as "txt", fall back to "application/octet-stream".
            return signature != null ? signature.Item4 : "application/octet-stream";
        }
    }
}

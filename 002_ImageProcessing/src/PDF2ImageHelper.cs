namespace ImageProcessing
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using PDF2Image;

    /// <summary>
    /// Страницы PDF в виде изображений (страницы считаются с 1).
    /// </summary>
    public static class PDF2ImageHelper
    {
        /// <summary>
        /// Количество страниц в файле PDF.
        /// </summary>
        public static int GetPageCount(string pdfFile)
        {
            return GhostscriptRenderer.GetPageCount(pdfFile);
        }

        /// <summary>
        /// Папка временных изображений (с разделителем в конце); создаётся, если её нет.
        /// </summary>
        public static string GetTempImagesPath()
        {
            var path = Path.Combine(Path.GetTempPath(), "ImageStationPdfImages") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Сохраняет страницу в новый файл JPEG во временной папке и возвращает его путь.
        /// </summary>
        public static string GetImageTempFile(string pdfFile, int page, int dpi)
        {
            var fileName = GetTempImagesPath() + Guid.NewGuid().ToString("N") + ".jpg";
            GhostscriptRenderer.RenderPage(pdfFile, page, dpi, fileName);
            return fileName;
        }

        /// <summary>
        /// Страница в виде байтов JPEG.
        /// </summary>
        public static byte[] GetImageBytes(string pdfFile, int page, int dpi)
        {
            var fileName = GetImageTempFile(pdfFile, page, dpi);
            try
            {
                return File.ReadAllBytes(fileName);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Эскиз страницы, вписанный в width x height, в новом файле PNG во временной папке.
        /// </summary>
        public static string GetThumbnailTempFile(string pdfFile, int width, int height, int dpi, int page)
        {
            var fileName = GetTempImagesPath() + Guid.NewGuid().ToString("N") + ".png";
            File.WriteAllBytes(fileName, GetThumbnailBytes(pdfFile, height, width, dpi, page));
            return fileName;
        }

        /// <summary>
        /// Эскиз страницы, вписанный в width x height, в виде байтов PNG.
        /// </summary>
        public static byte[] GetThumbnailBytes(string pdfFile, int height, int width, int dpi, int page)
        {
            using (var stream = new MemoryStream(GetImageBytes(pdfFile, page, dpi)))
            using (var image = Image.FromStream(stream))
            {
                var ratio = Math.Min((double)width / image.Width, (double)height / image.Height);
                using (var thumbnail = new Bitmap((int)(image.Width * ratio), (int)(image.Height * ratio)))
                {
                    using (var g = Graphics.FromImage(thumbnail))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(image, 0, 0, thumbnail.Width, thumbnail.Height);
                    }
                    using (var result = new MemoryStream())
                    {
                        thumbnail.Save(result, ImageFormat.Png);
                        return result.ToArray();
                    }
                }
            }
        }
    }
}

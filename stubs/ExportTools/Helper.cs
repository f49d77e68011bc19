// Stand-in for the ExportTools library (not served): writes PDF files of images with PDFsharp.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ExportTools.PdfHelper
{
    /// <summary>
    /// Создание PDF.
    /// </summary>
    public static class Helper
    {
        public static PdfCreator GetCreator()
        {
            return new PdfCreator();
        }

        /// <summary>
        /// Изображение для PDFsharp (сборка Core читает JPEG, но не всякий PNG: 1-битные и с палитрой
        /// нет): JPEG как есть, прочие форматы (PNG, TIFF, GIF, изображения в памяти) через PNG от
        /// System.Drawing.
        /// </summary>
        internal static XImage ToXImage(Image image, byte[] data)
        {
            if (data == null || !image.RawFormat.Equals(ImageFormat.Jpeg))
            {
                var png = new MemoryStream();
                image.Save(png, ImageFormat.Png);
                data = png.ToArray();
            }
            return XImage.FromStream(new MemoryStream(data));
        }
    }

    /// <summary>
    /// Создаёт PDF из изображений, по одному на страницу.
    /// </summary>
    public class PdfCreator : IDisposable
    {
        /// <summary>
        /// PDF из count изображений; страница размером с изображение (по его разрешению).
        /// При addTitles непустые заголовки становятся закладками страниц.
        /// </summary>
        public byte[] GenerateLetter(bool addTitles, int count, Func<int, string> title, Func<int, byte[]> image)
        {
            using (var document = new PdfDocument())
            {
                for (var i = 0; i < count; i++)
                {
                    var data = image(i);
                    using (var bitmap = Image.FromStream(new MemoryStream(data)))
                    {
                        var xImage = Helper.ToXImage(bitmap, data);
                        var page = document.AddPage();
                        // libgdiplus даёт разрешение 0, если в файле его нет; тогда размер берёт PDFsharp.
                        page.Width = XUnit.FromPoint(bitmap.HorizontalResolution > 0 ? bitmap.Width * 72.0 / bitmap.HorizontalResolution : xImage.PointWidth);
                        page.Height = XUnit.FromPoint(bitmap.VerticalResolution > 0 ? bitmap.Height * 72.0 / bitmap.VerticalResolution : xImage.PointHeight);
                        using (var gfx = XGraphics.FromPdfPage(page))
                            gfx.DrawImage(xImage, 0, 0, page.Width.Point, page.Height.Point);
                        var text = title(i);
                        if (addTitles && !string.IsNullOrEmpty(text))
                            document.Outlines.Add(text, page);
                    }
                }
                using (var stream = new MemoryStream())
                {
                    document.Save(stream);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Создатель ничего не удерживает между вызовами.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

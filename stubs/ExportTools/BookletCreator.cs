// Stand-in for the ExportTools library (not served): lays pages out as a booklet with PDFsharp.
using System;
using System.Drawing;
using System.IO;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace ExportTools.PdfHelper
{
    /// <summary>
    /// Буклет: по две страницы рядом на альбомном листе A4, в порядке брошюры
    /// (4 страницы: лицевая сторона 4|1, оборот 2|3); недостающие страницы остаются пустыми.
    /// Поля (в пунктах) оставляются слева и справа в каждой половине листа.
    /// </summary>
    public class BookletCreator
    {
        private readonly int _leftMargin;
        private readonly int _rightMargin;

        public BookletCreator(int leftMargin, int rightMargin)
        {
            _leftMargin = leftMargin;
            _rightMargin = rightMargin;
        }

        /// <summary>
        /// Буклет из count изображений (page получает индекс с 0; null - пустая страница).
        /// </summary>
        public byte[] Create(int count, Func<int, Bitmap> page)
        {
            return Create(count, (gfx, index, rect) =>
            {
                var bitmap = page(index);
                if (bitmap != null)
                    Draw(gfx, Helper.ToXImage(bitmap, null), bitmap.Width, bitmap.Height, rect);
            });
        }

        /// <summary>
        /// Буклет из страниц файла PDF.
        /// </summary>
        public byte[] CreateFromFile(string pdf)
        {
            using (var form = XPdfForm.FromFile(pdf))
            {
                return Create(form.PageCount, (gfx, index, rect) =>
                {
                    form.PageNumber = index + 1;
                    Draw(gfx, form, form.PointWidth, form.PointHeight, rect);
                });
            }
        }

        private byte[] Create(int count, Action<XGraphics, int, XRect> drawPage)
        {
            var slots = (count + 3) / 4 * 4;
            using (var document = new PdfDocument())
            {
                for (var sheet = 0; sheet < slots / 4; sheet++)
                {
                    // Номера страниц с 1: лицевая сторона, затем оборот (слева, справа).
                    AddSide(document, count, slots - 2 * sheet, 2 * sheet + 1, drawPage);
                    AddSide(document, count, 2 * sheet + 2, slots - 2 * sheet - 1, drawPage);
                }
                using (var stream = new MemoryStream())
                {
                    document.Save(stream);
                    return stream.ToArray();
                }
            }
        }

        private void AddSide(PdfDocument document, int count, int left, int right, Action<XGraphics, int, XRect> drawPage)
        {
            var side = document.AddPage();
            side.Size = PageSize.A4;
            side.Orientation = PageOrientation.Landscape;
            var half = side.Width.Point / 2;
            using (var gfx = XGraphics.FromPdfPage(side))
            {
                if (left <= count)
                    drawPage(gfx, left - 1, new XRect(_leftMargin, 0, half - _leftMargin - _rightMargin, side.Height.Point));
                if (right <= count)
                    drawPage(gfx, right - 1, new XRect(half + _leftMargin, 0, half - _leftMargin - _rightMargin, side.Height.Point));
            }
        }

        /// <summary>
        /// Вписывает страницу в rect с сохранением пропорций, по центру.
        /// </summary>
        private static void Draw(XGraphics gfx, XImage image, double width, double height, XRect rect)
        {
            var scale = Math.Min(rect.Width / width, rect.Height / height);
            gfx.DrawImage(image, rect.X + (rect.Width - width * scale) / 2, rect.Y + (rect.Height - height * scale) / 2,
                          width * scale, height * scale);
        }
    }
}

/*
 * Builds a three-page PDF with PDFsharp, each page a 144x216-point rectangle filled red, lime and
 * blue. It then checks PDF2ImageHelper's page count and its rendering of one page to an image
 * file.
 */
using System;
using System.Drawing;
using System.IO;
using ImageProcessing;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;

namespace ImageStation.Tests
{
    public class PdfTests
    {
        [Fact]
        public void PdfPagesAreCountedAndPageTwoRendersAtDpi()
        {
            var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            using (var document = new PdfDocument())
            {
                foreach (var brush in new[] { XBrushes.Red, XBrushes.Lime, XBrushes.Blue })
                {
                    var page = document.AddPage();
                    page.Width = XUnit.FromPoint(144);
                    page.Height = XUnit.FromPoint(216);
                    using (var gfx = XGraphics.FromPdfPage(page))
                        gfx.DrawRectangle(brush, 0, 0, 144, 216);
                }
                document.Save(pdf);
            }

            Assert.Equal(3, PDF2ImageHelper.GetPageCount(pdf));
            // Page numbers start at 1, so page 2 is the lime one. At 150 dpi, 144 points (2
            // inches) become 300 pixels and 216 points become 450.
            using (var image = new Bitmap(PDF2ImageHelper.GetImageTempFile(pdf, 2, 150)))
            {
                Assert.Equal(new Size(300, 450), image.Size);
                var pixel = image.GetPixel(150, 225);
                // The centre pixel is checked within tolerances, since rendering need not give
                // pure 0 or 255 values.
                Assert.True(pixel.G > 200 && pixel.R < 50 && pixel.B < 50, pixel.ToString());
            }
        }
    }
}

/*
 * Exercises the ImageProcessing library on small bitmaps built in code. Synthetic Code 39 barcodes
 * go to BarcodeDetector. Single-row pixel strips go to the filters of ImageCorrection and
 * Processor. White pages with an optional black block serve the blank-page check and the median
 * filter. Every expected colour is worked out from the input pixels, so each assertion pins down
 * the exact arithmetic of a filter. DrawCode39 is internal because MainFormTests reuses it to save
 * a barcode image to disk.
 */
namespace ImageStation.Tests
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Runtime.InteropServices;

    using ImageProcessing;

    using Xunit;

    public class ImageProcessingTests
    {
        /// <summary>
        /// Code 39: 9 elements (bar, space, ...), 1 = wide
        /// </summary>
        private static readonly Dictionary<char, string> Code39 = new Dictionary<char, string>
        {
            { '*', "010010100" }, { 'A', "100001001" }, { '1', "100100001" }, { '2', "001100001" }
        };

        /// <summary>
        /// Builds one flag per column and paints a 40-pixel-high barcode. Each element of a
        /// character is a run of dark columns (even index, a bar) or light columns (odd index, a
        /// space). The run is 6 columns wide if its pattern digit is '1' and 2 otherwise. With the
        /// three wide elements Code 39 gives each character, a character takes 3*6 + 6*2 = 30
        /// columns plus a 2-column gap. So "A12" with its two '*' guards spans 5*32 + 40 = 200
        /// columns.
        /// </summary>
        internal static Bitmap DrawCode39(string text, PixelFormat format)
        {
            // 20 light columns form the quiet zone before the start guard; the same 20 are added
            // after the stop guard.
            var dark = new List<bool>(new bool[20]);
            // Every character must be a key of the Code39 table, or the Dictionary indexer throws
            // KeyNotFoundException.
            foreach (char c in "*" + text + "*")
            {
                for (int i = 0; i < 9; i++)
                {
                    dark.AddRange(Enumerable.Repeat(i % 2 == 0, Code39[c][i] == '1' ? 6 : 2));
                }

                // A character starts and ends with a bar (indices 0 and 8), so this 2-column space
                // keeps neighbouring characters apart.
                dark.AddRange(new bool[2]);
            }

            dark.AddRange(new bool[20]);
            var bitmap = new Bitmap(dark.Count, 40, format);
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, format);
            // Only one scan line is built and then copied into all 40 rows, since every row of a
            // linear barcode is the same; the zero-filled buffer leaves bar columns at 0.
            var row = new byte[data.Stride];
            for (int x = 0; x < dark.Count; x++)
            {
                if (dark[x])
                {
                    continue;
                }

                // In 1bpp data the leftmost pixel of byte x/8 is bit 7. Setting a bit picks
                // palette entry 1, which is white in a new GDI+ 1bpp bitmap. For example, x = 10
                // sets bit 0x20 of byte 1.
                if (format == PixelFormat.Format1bppIndexed)
                {
                    row[x >> 3] |= (byte)(0x80 >> (x & 7));
                }
                else
                {
                    // 24bpp rows hold three bytes per pixel, so pixel x starts at byte 3x, and 255
                    // in all three makes it white.
                    row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = 255;
                }
            }

            for (int y = 0; y < bitmap.Height; y++)
            {
                // Rows lie Stride bytes apart in memory, which can be more than the pixel bytes
                // because of row padding.
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }

            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>
        /// Square 24bpp page of side size, white except for the black rectangle; Rectangle.Empty
        /// leaves it all white.
        /// </summary>
        private static Bitmap Page(int size, Rectangle black)
        {
            var bitmap = new Bitmap(size, size, PixelFormat.Format24bppRgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.FillRectangle(Brushes.Black, black);
            }

            return bitmap;
        }

        /// <summary>
        /// One-row strip with one pixel per colour given, so GetPixel(x, 0) reads back the x-th
        /// argument after a filter.
        /// </summary>
        private static Bitmap Pixels(params Color[] colors)
        {
            var bitmap = new Bitmap(colors.Length, 1, PixelFormat.Format24bppRgb);
            for (int x = 0; x < colors.Length; x++)
            {
                bitmap.SetPixel(x, 0, colors[x]);
            }

            return bitmap;
        }

        [Theory]
        [InlineData(PixelFormat.Format24bppRgb)]
        [InlineData(PixelFormat.Format1bppIndexed)]
        public void BarcodeSearch_FindsDrawnCode39(PixelFormat format)
        {
            using (Bitmap bitmap = DrawCode39("A12", format))
            using (var detector = new BarcodeDetector(bitmap))
            {
                // DecodeAll and Decode must agree on the single code, both for the colour and for
                // the 1bpp rendering.
                Assert.Equal(new[] { "A12" }, detector.DecodeAll());
                Assert.Equal("A12", detector.Decode());
            }
        }

        [Fact]
        public void BarcodeSearch_FaintCodeOnArgbBitmap_IsFoundInBlackAndWhite()
        {
            // Штрихи 134 на фоне 136: после бинаризации 135..255 - черный на белом
            using (Bitmap drawn = DrawCode39("A12", PixelFormat.Format24bppRgb))
            using (var bitmap = new Bitmap(drawn.Width, drawn.Height, PixelFormat.Format32bppArgb))
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        // DrawCode39 leaves bars at 0, so R == 0 picks bar pixels; bars and
                        // background then differ by just two grey levels.
                        int level = drawn.GetPixel(x, y).R == 0 ? 134 : 136;
                        bitmap.SetPixel(x, y, Color.FromArgb(level, level, level));
                    }
                }

                using (var detector = new BarcodeDetector(bitmap))
                {
                    // With default settings the low-contrast code is not found. Setting
                    // TryFindInBinaryImageIfNotFound on the same detector is the only change
                    // before the second call succeeds.
                    Assert.Empty(detector.DecodeAll());
                    detector.TryFindInBinaryImageIfNotFound = true;
                    Assert.Equal(new[] { "A12" }, detector.DecodeAll());
                }
            }
        }

        [Fact]
        public void BarcodeSearch_PageWithoutBarcode_GivesNone()
        {
            using (Bitmap bitmap = Page(100, Rectangle.Empty))
            using (var detector = new BarcodeDetector(bitmap))
            {
                Assert.Empty(detector.DecodeAll());
                // For an all-white page Decode gives null rather than an empty string, and
                // DecodeAll gives an empty sequence.
                Assert.Null(detector.Decode());
            }
        }

        [Fact]
        public void Filters_ChangePixelsAsSet()
        {
            // Серый 0.30R + 0.59G + 0.11B: (200, 100, 50) -> 124, затем порог 130..255
            using (Bitmap bitmap = Pixels(Color.FromArgb(200, 100, 50), Color.FromArgb(200, 200, 200)))
            using (var correction = new ImageCorrection(new ProcessingSettings { ColorWhiteMin = 130, ColorWhiteMax = 255 }, bitmap))
            {
                correction.ToGrayScale();
                // Every channel of the first pixel is replaced by its grey value 124.
                Assert.Equal(Color.FromArgb(124, 124, 124), bitmap.GetPixel(0, 0));
                correction.DoBinarization();
                // 124 lies below the 130..255 range and turns black, while the second pixel's grey
                // 200 lies inside it and turns white.
                Assert.Equal(Color.FromArgb(0, 0, 0), bitmap.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(255, 255, 255), bitmap.GetPixel(1, 0));
            }

            // Гамма: C * v^Hamma, 16 * 100^0.5 = 160
            using (Bitmap bitmap = Pixels(Color.FromArgb(100, 49, 0)))
            using (var correction = new ImageCorrection(new ProcessingSettings { C = 16, Hamma = 0.5 }, bitmap))
            {
                correction.HammaCorrection();
                // Each channel is mapped on its own: 16 * 49^0.5 = 112 and 16 * 0^0.5 = 0.
                Assert.Equal(Color.FromArgb(160, 112, 0), bitmap.GetPixel(0, 0));
            }

            // Цветовой фильтр (как в окне обработки): красный в диапазоне становится белым, черный остается
            using (Bitmap bitmap = Pixels(Color.FromArgb(230, 20, 20), Color.Black))
            {
                // The array holds one {min, max} row per channel in R, G, B order. 230, 20 and 20
                // all fall within their ranges, while black fails the red range 221..255.
                new Processor().ColorFilter(bitmap, new[,] { { 221, 255 }, { 0, 50 }, { 0, 50 } });
                Assert.Equal(Color.FromArgb(255, 255, 255), bitmap.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(0, 0, 0), bitmap.GetPixel(1, 0));
            }
        }

        [Fact]
        public void Filters_DoNotDependOnEarlierCallsOfTheSameProcessor()
        {
            // One Processor serves every step below, after it has handled an 8bpp indexed and a
            // 32bpp ARGB bitmap. The expected values match those Filters_ChangePixelsAsSet gets
            // with fresh objects.
            var processor = new Processor();

            // Инверсия 8-битной палитровой картинки оставляет в процессоре ее формат
            using (var indexed = new Bitmap(4, 4, PixelFormat.Format8bppIndexed))
                processor.Invert(indexed);
            using (Bitmap bitmap = Pixels(Color.FromArgb(200, 100, 50), Color.FromArgb(200, 200, 200)))
            {
                processor.ToGrayBitmap(bitmap);
                processor.Binarization(bitmap, 130, 255);
                Assert.Equal(Color.FromArgb(0, 0, 0), bitmap.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(255, 255, 255), bitmap.GetPixel(1, 0));
            }

            using (Bitmap bitmap = Pixels(Color.FromArgb(100, 49, 0)))
            {
                processor.HammaProcessing(bitmap, 16, 0.5);
                Assert.Equal(Color.FromArgb(160, 112, 0), bitmap.GetPixel(0, 0));
            }

            // После 32-битной картинки гистограмма 24-битной считается по 3 байта на точку
            using (var argb = new Bitmap(4, 4, PixelFormat.Format32bppArgb))
                processor.Invert(argb);
            using (Bitmap bitmap = Pixels(Color.FromArgb(10, 20, 30), Color.FromArgb(10, 20, 30), Color.FromArgb(10, 20, 30)))
            {
                // The histogram is indexed [channel, level], so three equal pixels put a count of
                // 3 at R = 10, G = 20 and B = 30.
                int[,] brightness = processor.CalcBrightness(bitmap);
                Assert.Equal(new[] { 3, 3, 3 }, new[] { brightness[0, 10], brightness[1, 20], brightness[2, 30] });
            }

            using (Bitmap bitmap = Page(3, new Rectangle(1, 1, 1, 1)))
            {
                // The black centre of a 3x3 page is surrounded by eight white pixels, so the
                // median of its neighbourhood is white and the dot vanishes.
                processor.MedianFilter(bitmap);
                Assert.Equal(Color.FromArgb(255, 255, 255), bitmap.GetPixel(1, 1));
            }
        }

        [Fact]
        public void Invert_OneBitPage_ReportsOneStepPerRow()
        {
            using (var bitmap = new Bitmap(100, 10, PixelFormat.Format1bppIndexed))
            {
                int max = 0;
                var steps = new List<int>();
                // The first callback gets the step count once and the second gets each step index,
                // so a 10-row bitmap yields 10 and then 0 through 9.
                new Processor().Invert(bitmap, m => max = m, steps.Add);
                Assert.Equal(10, max);
                Assert.Equal(Enumerable.Range(0, 10), steps);
            }
        }

        [Fact]
        public void RotateImg_PaletteImage_TurnsOnOpaqueBackground()
        {
            // Turning a 20x10 palette image by 90 degrees swaps width and height to 10x20.
            using (var gif = new Bitmap(20, 10, PixelFormat.Format8bppIndexed))
            using (Bitmap turned = ImageHelper.RotateImg(gif, 90, Color.White))
                Assert.Equal(new Size(10, 20), turned.Size);
        }

        [Fact]
        public void BlankPageCheck_WhiteIsBlank_BlackBlockIsNot()
        {
            using (Bitmap white = Page(100, Rectangle.Empty))
            using (Bitmap block = Page(100, new Rectangle(45, 45, 10, 10)))
            {
                // A 10x10 black block covers 1% of the 100x100 page, and that is already enough
                // for the page not to count as blank.
                Assert.True(new ImageCorrection(new ProcessingSettings(), white).IsBlankImage());
                Assert.False(new ImageCorrection(new ProcessingSettings(), block).IsBlankImage());
            }
        }
    }
}

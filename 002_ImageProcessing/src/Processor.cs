/*
 * Edits System.Drawing bitmaps in place with pixel operations: grayscale, per-channel
 * binarization, inversion, color-range whitening, power-law (gamma) correction, median and
 * harmonic-mean smoothing, and vertical or 180-degree flips; it can also test a page for blankness
 * and build per-channel histograms. Most methods lock the whole bitmap with LockBits, walk each
 * row from Scan0 by Stride with unsafe byte pointers, and release the lock in a finally block so
 * it is freed even if a pixel step throws. Progress is reported through optional callbacks: before
 * receives the row count, progress receives each finished row index, and after runs when the work
 * ends. The fields pxf and pixelSize are shared and overwritten by some methods, so concurrent
 * calls on one instance see each other's values; rad fixes the filter window size.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.Drawing.Imaging;

namespace ImageProcessing
{
    /// <summary>
    /// Holds no bitmap between calls: each public method takes the bitmap to work on, and every
    /// LockBits is paired with an UnlockBits inside the same method.
    /// </summary>
    public class Processor : IDisposable
    {
        /// <summary>
        /// These three fields are shared by every method. Invert, IsBlankImage, ColorFilter,
        /// RotateFlipByY and Rotate180 overwrite pxf and pixelSize with the format of the bitmap
        /// they were given. ToGrayBitmap, Binarization, HammaProcessing, MedianFilter and
        /// CalcBrightness lock as 24bppRgb with local values, whatever an earlier call left here.
        /// </summary>
        private System.Drawing.Imaging.PixelFormat pxf = PixelFormat.Format24bppRgb;
        /// <summary>
        /// Bytes per pixel for pointer arithmetic: pixel x of a row starts at byte x * pixelSize,
        /// so 3 for 24bpp, 4 for 32bpp and 1 for 8bpp.
        /// </summary>
        private int pixelSize = 3;
        /// <summary>
        /// Window radius for MedianFilter and AVCFilter; the window is (2 * rad + 1) squared
        /// pixels, so 9 pixels with the value 1.
        /// </summary>
        private int rad = 1;


        /// <summary>
        /// Grayscale the bitmap
        /// </summary>
        /// <param name="bmp">Bitmap for grayscale</param>
        /// <param name="before">Action will invoke before start processing, pass max value of progress there</param>
        /// <param name="progress">Update progress</param>
        /// <param name="after">Action will invoke after processing</param>
        public unsafe void ToGrayBitmap(Bitmap bmp, Action<int> before = null, Action<int> progress = null, Action after = null)
        {
            // Returns without calling before or after for any format other than 24bpp RGB, 32bpp
            // RGB or 32bpp ARGB, leaving the bitmap untouched.
            if ((bmp.PixelFormat != PixelFormat.Format24bppRgb) && (bmp.PixelFormat != PixelFormat.Format32bppRgb) && (bmp.PixelFormat != PixelFormat.Format32bppArgb))
            {
                return;
            }

            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            PixelFormat pxf = PixelFormat.Format24bppRgb;
            int pixelSize = 3;
            // Requesting 24bpp also on a 32bpp bitmap makes GDI+ hand back a converted
            // 3-byte-per-pixel buffer, which is written back into the bitmap on UnlockBits.
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadWrite, pxf);
            

            if (before != null)
            {
                before(bitmapData.Height);
            }

            IntPtr Scan0 = bitmapData.Scan0;

            try
            {
                for (int y = 0; y < bitmapData.Height; y++)
                {
                    // Rows start Stride bytes apart, and Stride can be larger than Width * 3
                    // because GDI+ pads rows, so each row pointer is computed from Stride and not
                    // from the width.
                    byte* px = (byte*)Scan0 + y * bitmapData.Stride;
                    for (int x = 0; x < bitmapData.Width; x++)
                    {
                        // In a 24bpp buffer byte 0 is blue, 1 green and 2 red, so the weights
                        // 0.30, 0.59 and 0.11 go to red, green and blue; e.g. R=200, G=100, B=50
                        // gives 60 + 59 + 5.5 = 124.5, which Convert.ToByte rounds to the even
                        // value 124.
                        byte avgColor = Convert.ToByte(0.30 * px[x * pixelSize + 2] + 0.59 * px[x * pixelSize + 1] + 0.11 * px[x * pixelSize]);
                        // All three channels get the same value, so the pixel stays in 24bpp color
                        // layout but shows as gray.
                        px[x * pixelSize] = px[x * pixelSize + 1] = px[x * pixelSize + 2] = avgColor;

                    }
                    if (progress != null)
                    {
                        progress(y);
                    }
                }
            }
            finally
            {
                if (after != null)
                {
                    after();
                }
                // Unlocking after the after callback means the callback runs while the bitmap is
                // still locked.
                bmp.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// Binarization of the bitmap
        /// </summary>
        /// <param name="bmp">Bitmap</param>
        /// <param name="start">Binarization border value 1</param>
        /// <param name="end">Binarization border value 2</param>
        /// <param name="progress">Update progress</param>
        /// <param name="before">Action will invoke before start processing, pass max value of progress there</param>
        /// <param name="after">Action will invoke after processing</param>
        public unsafe void Binarization(Bitmap bmp, int start, int end, Action<int> before = null, Action<int> progress = null, Action after = null)
        {
            // Other pixel formats return silently, as in ToGrayBitmap.
            if ((bmp.PixelFormat != PixelFormat.Format24bppRgb) && (bmp.PixelFormat != PixelFormat.Format32bppRgb) && (bmp.PixelFormat != PixelFormat.Format32bppArgb))
            {
                return;
            }
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            PixelFormat pxf = PixelFormat.Format24bppRgb;
            int pixelSize = 3;
            // Locked as 24bpp whatever the source format, so 32bpp images are converted on lock
            // and written back on unlock.
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect,ImageLockMode.ReadWrite, pxf);

            if (before != null)
            {
                before(bitmapData.Height);
            }

            IntPtr Scan0 = bitmapData.Scan0;

            try
            {
                for (int y = 0; y < bitmapData.Height; y++)
                {
                    byte* px = (byte*)Scan0 + y * bitmapData.Stride;

                    for (int x = 0; x < bitmapData.Width; x++)
                    {
                        // Each channel is tested on its own: a value inside [start, end] becomes
                        // 255 and one outside becomes 0. With start 100 and end 200, a pixel with
                        // channels 150, 50 and 230 becomes 255, 0 and 0, so a color image can come
                        // out with mixed channels. The byte casts keep only the low 8 bits of
                        // start and end, so 256 compares as 0.
                        px[x * pixelSize] = px[x * pixelSize] < (byte)start || px[x * pixelSize] > (byte)end ? (byte)0 : (byte)255;
                        px[x * pixelSize + 1] = px[x * pixelSize + 1] < (byte)start || px[x * pixelSize + 1] > (byte)end ? (byte)0 : (byte)255;
                        px[x * pixelSize + 2] = px[x * pixelSize + 2] < (byte)start || px[x * pixelSize + 2] > (byte)end ? (byte)0 : (byte)255;
                    }
                    if (progress != null)
                    {
                        progress(y);
                    }
                }
            }
            finally
            {
                if (after != null)
                {
                    after();
                }
                bmp.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// Invert image
        /// </summary>
        /// <param name="bmp">Bitmap</param>
        /// <param name="before">Action will invoke before start processing, pass max value of progress there</param>
        /// <param name="progress">Update progress</param>
        /// <param name="after">Action will invoke after processing</param>
        public unsafe void Invert(Bitmap bmp, Action<int> before = null, Action<int> progress = null, Action after = null)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Unlike the 24bpp-only methods, the bitmap is locked in its own format, and the
            // shared fields are set from it for the switch below.
            pxf = bmp.PixelFormat;
            // GetPixelFormatSize returns bits per pixel, so integer division by 8 gives 0 for
            // 1bpp, which only the byte-wise 1bpp branch tolerates because it does not use
            // pixelSize.
            pixelSize = Image.GetPixelFormatSize(pxf) / 8;
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadWrite, pxf);
            IntPtr Scan0 = bitmapData.Scan0;

            if (before != null)
            {
                before(bitmapData.Height);
            }

            try
            {
                switch (pxf)
                {
                    case PixelFormat.Format1bppIndexed:
                        {
                            IntPtr ptr = bitmapData.Scan0;
                            byte* pFirstPixel = (byte*)ptr.ToPointer();

                            // The 1bpp case flips every byte of the locked buffer, including the
                            // padding bytes at the end of each row. progress is called once per
                            // row, after its last byte.
                            for (int y = 0; y < bitmapData.Height * bitmapData.Stride; y++)
                            {
                                *(pFirstPixel + y) = (byte)~*(pFirstPixel + y);
                                if (progress != null && (y + 1) % bitmapData.Stride == 0)
                                {
                                    // The flat byte counter is turned back into a row number; with
                                    // Stride 4, byte 7 ends row 7 / 4 = 1.
                                    progress(y / bitmapData.Stride);
                                }
                            }
                            break;
                        }
                    case PixelFormat.Format8bppIndexed:
                        {
                            for (int y = 0; y < bitmapData.Height; y++)
                            {
                                byte* px = (byte*)Scan0 + y * bitmapData.Stride;
                                for (int x = 0; x < bitmapData.Width; x++)
                                {
                                    // For 8bpp the byte is a palette index, so 255 minus the index
                                    // inverts the index itself; the color shown afterwards depends
                                    // on what the palette holds at the mirrored index.
                                    byte avgColor = *(px + x * pixelSize);
                                    *(px + x * pixelSize) = (byte)Convert.ToByte((255 - avgColor));
                                }
                                if (progress != null)
                                {
                                    progress(y);
                                }
                            }
                            break;
                        }
                    case PixelFormat.Format24bppRgb:
                    case PixelFormat.Format32bppArgb:
                    case PixelFormat.Format32bppRgb:
                        {
                            for (int y = 0; y < bitmapData.Height; y++)
                            {
                                byte* px = (byte*)Scan0 + y * bitmapData.Stride;
                                for (int x = 0; x < bitmapData.Width; x++)
                                {

                                    // Each of the three color bytes becomes 255 minus itself; for
                                    // 32bpp the fourth (alpha or unused) byte at offset 3 is left
                                    // as it was.
                                    px[x * pixelSize + 2] = Convert.ToByte(255 - px[x * pixelSize + 2]);
                                    px[x * pixelSize + 1] = Convert.ToByte(255 - px[x * pixelSize + 1]);
                                    px[x * pixelSize] = Convert.ToByte(255 - px[x * pixelSize]);
                                }
                                if (progress != null)
                                {
                                    progress(y);
                                }
                            }
                            break;
                        }

                    default:
                        // Formats other than 1bpp, 8bpp, 24bpp and 32bpp RGB/ARGB throw after
                        // LockBits, and the finally block still runs after and unlocks.
                        throw new Exception("Not correct(supported) pixelformat");
                }
            }
            finally
            {
                if (after != null)
                {
                    after();
                }
                bmp.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// Determinate, if bitmap is blank
        /// </summary>
        /// <param name="bmp">Bitmap</param>
        /// <param name="before">Action will invoke before start processing, pass max value of progress there</param>
        /// <param name="progress">Update progress</param>
        /// <param name="after">Action will invoke after processing</param>
        public unsafe bool IsBlankImage(Bitmap bmp, Action<int> before = null, Action<int> progress = null, Action after = null)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Sets the shared fields from the bitmap and locks in its native format, so the 1bpp
            // and 8bpp branches read raw bits and palette indices.
            pxf = bmp.PixelFormat;
            pixelSize = Image.GetPixelFormatSize(pxf) / 8;
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect,ImageLockMode.ReadWrite, pxf);

            if (before != null)
            {
                before(bitmapData.Height);
            }

            
            IntPtr Scan0 = bitmapData.Scan0;
            int blackPixels = 0;

            // Gray values from b1 to b2 count as white; anything below 125 counts as a dark pixel.
            int b1 = 125, b2 = 255;
            // A margin of 5% of the width and height is skipped on every side; Convert.ToInt32
            // rounds, so a width of 30 gives 1.5, rounded to dx = 2.
            int dx = Convert.ToInt32(bmp.Width * 0.05);
            int dy = Convert.ToInt32(bmp.Height * 0.05);

            try
            {
                switch (pxf)
                {
                    case PixelFormat.Format1bppIndexed:
                        {
                            IntPtr ptr = bitmapData.Scan0;
                            byte* suspectsPointer = (byte*)ptr.ToPointer();

                            for (int y = dy; y < bitmapData.Height - dy; y++)
                            {
                                for (int x = dx; x < bitmapData.Width - dx; x++)
                                {
                                    // 1bpp packs 8 pixels per byte with the leftmost pixel in the
                                    // highest bit: x = 10 reads byte 1 of the row with mask 128 >>
                                    // 2 = 32.
                                    int index = y * bitmapData.Stride + (x >> 3);
                                    byte b = (byte)(128 >> (x & 0x0007));

                                    // A cleared bit is counted as dark; what that bit value shows
                                    // depends on the bitmap's palette.
                                    if ((*(suspectsPointer + index) & b) == 0)
                                    {
                                        blackPixels++;
                                    }
                                }
                                if (progress != null)
                                {
                                    progress(y);
                                }
                            }
                            break;
                        }
                    case PixelFormat.Format8bppIndexed:
                        {
                            var palette = bmp.Palette.Entries;
                            // Flattens the palette into R, G, B triples so each index maps
                            // straight to its three components.
                            var color_palette = new byte[3 * palette.Length];
                            for (int n = 0; n < palette.Length; n++)
                            {
                                color_palette[n * 3] = palette[n].R;
                                color_palette[n * 3 + 1] = palette[n].G;
                                color_palette[n * 3 + 2] = palette[n].B;
                            }
                            for (int y = dy; y < bitmapData.Height - dy; y++)
                            {
                                byte* px = (byte*)Scan0 + y * bitmapData.Stride;
                                for (int x = dx; x < bitmapData.Width - dx; x++)
                                {
                                    // With 8bpp pixelSize is 1, so this reads the palette index of
                                    // pixel x, which selects the triple at color_index * 3.
                                    byte color_index = px[x * pixelSize];
                                    // Gray is weighted from the palette color, red at offset 0 and
                                    // blue at offset 2, matching the 0.30, 0.59, 0.11 weights used
                                    // for direct pixels.
                                    byte avgColor = Convert.ToByte(0.30 * color_palette[color_index * 3] + 0.59 * color_palette[color_index * 3 + 1] + 0.11 * color_palette[color_index * 3 + 2]);
                                    avgColor = avgColor < b1 || avgColor > b2 ? (byte)0 : (byte)255;
                                    if (avgColor == 0)
                                        blackPixels++;
                                }
                                if (progress != null)
                                {
                                    progress(y);
                                }
                            }
                            break;
                        }
                    case PixelFormat.Format24bppRgb:
                    case PixelFormat.Format32bppArgb:
                    case PixelFormat.Format32bppRgb:
                        {

                            for (int y = dy; y < bitmapData.Height - dy; y++)
                            {
                                byte* px = (byte*)Scan0 + y * bitmapData.Stride;
                                for (int x = dx; x < bitmapData.Width - dx; x++)
                                {
                                    // For 24bpp and 32bpp the bytes are B, G, R, so red is at
                                    // offset 2; the alpha byte of 32bppArgb is not read.
                                    byte avgColor = Convert.ToByte(0.30 * px[x * pixelSize + 2] + 0.59 * px[x * pixelSize + 1] + 0.11 * px[x * pixelSize]);
                                    avgColor = avgColor < b1 || avgColor > b2 ? (byte)0 : (byte)255;
                                    if (avgColor == 0)
                                        blackPixels++;
                                }
                                if (progress != null)
                                {
                                    progress(y);
                                }
                            }
                            break;
                        }
                    default:
                        // Unsupported formats throw; after and UnlockBits still run in the finally
                        // block.
                        throw new Exception("Not correct(supported) pixelformat");

                }
            }
            finally
            {
                if (after != null)
                {
                    after();
                }
                bmp.UnlockBits(bitmapData);
            }
            //if more, then 0.05%
            double blP = (bmp.Width * bmp.Height) * 0.0005;
            // The limit is 0.05% of the whole image area, not of the scanned inner area. For 1000
            // x 1000 the inner 900 x 900 pixels are checked against 500: fewer than 500 dark
            // pixels makes the page count as blank.
            return blackPixels < blP;
        }

        /// <summary>
        /// Color filter of image
        /// </summary>
        /// <param name="bmp">Bitmap</param>
        /// <param name="scope">Color scope</param>
        /// <param name="before">Action will invoke before start processing, pass max value of progress there</param>
        /// <param name="progress">Update progress</param>
        /// <param name="after">Action will invoke after processing</param>
        public unsafe void ColorFilter(Bitmap bmp, int[,] scope, Action<int> before = null, Action<int> progress = null, Action after = null)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            pxf = bmp.PixelFormat;
            // Only 24bpp RGB and 32bpp ARGB are accepted; 32bpp RGB and every other format throw
            // before any lock is taken.
            if ((pxf != PixelFormat.Format24bppRgb) && (pxf != PixelFormat.Format32bppArgb))
            {
                throw new Exception("The actual pixel format of the image data must be Format24bppRgb or Format32bppArgb pixelformat");
            }
            var pixel = Image.GetPixelFormatSize(pxf);
            // Bits per pixel divided by 8 gives 3 or 4, so the same loop walks both accepted
            // layouts.
            pixelSize = pixel / 8;
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect,ImageLockMode.ReadWrite, pxf);

            if (before != null)
            {
                before(bitmapData.Height);
            }

            IntPtr Scan0 = bitmapData.Scan0;

            try
            {
                for (int y = 0; y < bitmapData.Height; y++)
                {
                    byte* px = (byte*)Scan0 + y * bitmapData.Stride;
                    for (int x = 0; x < bitmapData.Width; x++)
                    {
                        //B
                        if (px[x * pixelSize] >= (byte)scope[2, 0] && px[x * pixelSize] <= (byte)scope[2, 1] &&
                            //G
                            px[x * pixelSize + 1] >= (byte)scope[1, 0] && px[x * pixelSize + 1] <= (byte)scope[1, 1] &&
                            //R
                            px[x * pixelSize + 2] >= (byte)scope[0, 0] && px[x * pixelSize + 2] <= (byte)scope[0, 1]
                            )
                        {
                            // Pixels outside any one range keep their color, and the alpha byte of
                            // 32bpp pixels is never changed.
                            px[x * pixelSize] = px[x * pixelSize + 1] = px[x * pixelSize + 2] = 255;
                        }
                    }
                    if (progress != null)
                    {
                        progress(y);
                    }
                }
            }
            finally
            {
                if (after != null)
                {
                    after();
                }
                bmp.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// Contrast and gamma correction (hamma processing, equalization)
        /// </summary>
        /// <param name="bmp">Bitmap</param>
        /// <param name="c">C value</param>
        /// <param name="hamma">Hamma value</param>
        /// <param name="before">Action will invoke before start processing, pass max value of progress there</param>
        /// <param name="progress">Update progress</param>
        /// <param name="after">Action will invoke after processing</param>
        public unsafe void HammaProcessing(Bitmap bmp, double c, double hamma, Action<int> before = null, Action<int> progress = null, Action after = null)
        {
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Locks as 24bppRgb, whatever format earlier calls on this instance left in the fields.
            PixelFormat pxf = PixelFormat.Format24bppRgb;
            int pixelSize = 3;
            // Locks as 24bpp, so 32bpp images are converted on lock and written back on unlock.
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadWrite, pxf);

            if (before != null)
            {
                before(bitmapData.Height);
            }

            IntPtr Scan0 = bitmapData.Scan0;
            int red, green, blue;

            try
            {
                for (int y = 0; y < bitmapData.Height; y++)
                {
                    byte* px = (byte*)Scan0 + y * bitmapData.Stride;
                    for (int x = 0; x < bitmapData.Width; x++)
                    {
                        red = px[x * pixelSize + 2];
                        green = px[x * pixelSize + 1]; ;
                        blue = px[x * pixelSize];

                        // Applies c * v^hamma to each channel on the raw 0-255 scale: with c = 1
                        // and hamma = 0.5, 100 becomes 10, while c = 16 with hamma = 0.5 maps 100
                        // to 160 and 255 to about 255.5, rounded to 256.
                        red = Convert.ToInt32(c * Math.Pow(red, hamma));
                        green = Convert.ToInt32(c * Math.Pow(green, hamma));
                        blue = Convert.ToInt32(c * Math.Pow(blue, hamma));
                        // Results are clamped into 0-255 before the byte cast, so the 256 from the
                        // example above is stored as 255 rather than wrapping.
                        red = red > 255 ? 255 : red;
                        red = red < 0 ? 0 : red;
                        green = green > 255 ? 255 : green;
                        green = green < 0 ? 0 : green;
                        blue = blue > 255 ? 255 : blue;
                        blue = blue < 0 ? 0 : blue;

                        px[x * pixelSize + 2] = (byte)red;
                        px[x * pixelSize + 1] = (byte)green;
                        px[x * pixelSize] = (byte)blue;
                    }
                    if (progress != null)
                    {
                        progress(y);
                    }
                }
            }
            finally
            {
                // Here UnlockBits runs before the after callback, so after already sees an
                // unlocked bitmap.
                bmp.UnlockBits(bitmapData);
                if (after != null)
                {
                    after();
                }
            }
        }

        /// <summary>
        /// Median filter
        /// </summary>
        /// <param name="bitmap">Bitmap for filtering</param>
        public void MedianFilter(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            // Border pixels closer than rad to an edge are never filtered, since their window
            // would leave the image. Each inner pixel is handled by its own call that locks and
            // unlocks a small region.
            for (int x = rad; x < width - rad; x++)
            {
                for (int y = rad; y < height - rad; y++)
                {
                    // Results are written straight into the bitmap, so windows of later pixels (x
                    // outer loop, y inner) already include neighbors that were filtered before
                    // them.
                    MedianFilterForPixel(bitmap, x, y);
                }
            }
        }

        /// <summary>
        /// MedianFilter for one pixel
        /// </summary>
        /// <param name="bmp">Bitmap</param>
        /// <param name="x">X coord for pixel</param>
        /// <param name="y">Y coord for pixel</param>
        private unsafe void MedianFilterForPixel(Bitmap bmp, int x, int y)
        {
            // Number of samples per channel: 9 for rad 1.
            int size = (2 * rad + 1) * (2 * rad + 1);
            byte R, G, B;
            int index = 0;
            byte[] rArray = new byte[size];
            byte[] gArray = new byte[size];
            byte[] bArray = new byte[size];

            PixelFormat pxf = PixelFormat.Format24bppRgb;
            int pixelSize = 3;

            // Locks a square of side 2 * rad + 1 starting one pixel left of and above (x, y), so
            // for rad 1 the pixel sits at the center of the 3 x 3 block.
            Rectangle rect = new Rectangle(x - 1, y - 1, 2 * rad + 1, 2 * rad + 1);
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadWrite, pxf);

            IntPtr Scan0 = bitmapData.Scan0;

            try
            {
                for (int yy = 0; yy < rect.Height; yy++)
                {
                    byte* px = (byte*)Scan0 + yy * bitmapData.Stride;
                    // bitmapData.Width equals the window side, so each row adds that many samples
                    // and index ends at size.
                    for (int xx = 0; xx < bitmapData.Width; xx++)
                    {
                        bArray[index] = *(px + xx * pixelSize);
                        gArray[index] = px[xx * pixelSize + 1];
                        rArray[index] = px[xx * pixelSize + 2];
                        index++;
                    }
                }
                // Each channel is sorted on its own, so the output red, green and blue medians can
                // come from different pixels of the window.
                Array.Sort(rArray);
                Array.Sort(gArray);
                Array.Sort(bArray);

                // With 9 samples mid is 4, the fifth smallest: for red values 10, 10, 20, 30, 40,
                // 50, 60, 90, 200 the center gets 40.
                int mid = size / 2;
                R = rArray[mid];
                B = bArray[mid];
                G = gArray[mid];

                // Row 1 and column 1 of the locked window is the center pixel; bytes are written
                // in B, G, R order.
                byte* p = (byte*)Scan0 + bitmapData.Stride + pixelSize;
                *p = B;
                *(p + 1) = G;
                *(p + 2) = R;
            }
            finally
            {
                bmp.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// AVGFilter for image
        /// </summary>
        /// <param name="bitmap">Bitmap</param>
        public void AVCFilter(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;

            // Same border rule as MedianFilter: pixels within rad of an edge keep their value.
            for (int xx = rad; xx < width - rad; xx++)
            {
                for (int yy = rad; yy < height - rad; yy++)
                {
                    // Works in place through GetPixel and SetPixel, so windows of later pixels
                    // already contain smoothed values.
                    AVGFilterForPixel(bitmap, xx, yy);
                }
            }
        }

        /// <summary>
        /// AVGFilter for one pixel
        /// </summary>
        /// <param name="bitmap">Bitmap</param>
        /// <param name="x">X coord for pixel</param>
        /// <param name="y">Y coord for pixel</param>
        private void AVGFilterForPixel(Bitmap bitmap, int x, int y)
        {
            int countOfPixels = (2 * rad + 1) * (2 * rad + 1);
            byte[] pixelNewValues = new byte[3];
            int index = 0;
            byte[][] oldPixelValues = new byte[3][];
            oldPixelValues[0] = new byte[countOfPixels];
            oldPixelValues[1] = new byte[countOfPixels];
            oldPixelValues[2] = new byte[countOfPixels];
            // Samples are collected column by column; the order does not matter because only their
            // reciprocals are summed.
            for (int xx = x - rad; xx <= x + rad; xx++)
            {
                for (int yy = y - rad; yy <= y + rad; yy++)
                {
                    Color pixelValue = bitmap.GetPixel(xx, yy);
                    oldPixelValues[0][index] = pixelValue.R;
                    oldPixelValues[1][index] = pixelValue.G;
                    oldPixelValues[2][index] = pixelValue.B;
                    index++;
                }
            }

            for (int colorIndex = 0; colorIndex < 3; colorIndex++)
            {
                double summ = 0.0;
                for (int n = 0; n < oldPixelValues[colorIndex].Length; n++)
                {
                    // Zero values are skipped to avoid dividing by zero but still count in
                    // countOfPixels, which raises the result.
                    if (oldPixelValues[colorIndex][n] != 0)
                    {
                        summ += (1.0 / oldPixelValues[colorIndex][n]);
                    }
                }
                // Harmonic mean: count divided by the sum of reciprocals. Nine values of 100 give
                // 9 / 0.09 = 100; eight of 100 and one 0 give 9 / 0.08 = 112.5, which
                // Convert.ToByte rounds to even as 112. A window of all zeros gives 0.
                pixelNewValues[colorIndex] = Convert.ToByte(summ > 0 ? Math.Min(countOfPixels / summ, 255) : 0);
                pixelNewValues[colorIndex] = pixelNewValues[colorIndex] > 255 ? (byte)255 : pixelNewValues[colorIndex];
                pixelNewValues[colorIndex] = pixelNewValues[colorIndex] < 0 ? (byte)0 : pixelNewValues[colorIndex];
            }

            // FromArgb with three arguments sets alpha to 255, so any transparency of the pixel is
            // dropped.
            bitmap.SetPixel(x, y, Color.FromArgb(pixelNewValues[0], pixelNewValues[1], pixelNewValues[2]));
        }

        /// <summary>
        /// Calculate brightness 
        /// </summary>
        /// <param name="bitmap">Bitmap</param>
        /// <returns>int[3, 256]</returns>
        public unsafe int[,] CalcBrightness(Bitmap bitmap)
        {
            // Histogram with row 0 for red, 1 for green and 2 for blue; cell [c, v] counts pixels
            // whose channel c equals v, so each row sums to Width * Height.
            int[,] result = new int[3, 256];
            PixelFormat pxf = PixelFormat.Format24bppRgb;
            int pixelSize = 3;
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // The lock always requests 24bpp, so GDI+ converts other formats and all channels are
            // read at 3-byte steps, whatever pixelSize an earlier call left in the field.
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect,ImageLockMode.ReadWrite, pxf);

            IntPtr Scan0 = bitmapData.Scan0;

            try
            {
                for (int y = 0; y < rect.Height; y++)
                {
                    byte* px = (byte*)Scan0 + y * bitmapData.Stride;
                    for (int x = 0; x < bitmapData.Width; x++)
                    {
                        // Bytes are B, G, R in the 24bpp buffer, so offset 2 feeds the red row.
                        result[0, px[x * pixelSize + 2]]++;
                        result[1, px[x * pixelSize + 1]]++;
                        result[2, px[x * pixelSize]]++;
                    }
                }
            }
            finally
            {

                bitmap.UnlockBits(bitmapData);
            }

            return result;
        }

        /// <summary>
        /// Rotation of Bitmap by Y axis
        /// </summary>
        /// <param name="bmp">Bitmap</param>
        /// <param name="before">Action will invoke before start processing, pass max value of progress there</param>
        /// <param name="progress">Update progress</param>
        /// <param name="after">Action will invoke after processing</param>
        public unsafe void RotateFlipByY(Bitmap bmp, Action<int> before = null, Action<int> progress = null, Action after = null)
        {
            // Formats other than 24bpp RGB and 32bpp ARGB/RGB go to GDI+ RotateFlip with
            // Rotate180FlipX, which mirrors the image top to bottom like the loop below; no
            // callbacks run on that path.
            if ((bmp.PixelFormat != PixelFormat.Format24bppRgb) && (bmp.PixelFormat != PixelFormat.Format32bppArgb) && (bmp.PixelFormat != PixelFormat.Format32bppRgb))
            {
                bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                return;
            }

            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            pxf = bmp.PixelFormat;
            pixelSize = Image.GetPixelFormatSize(pxf) / 8;
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadWrite, pxf);

            if (before != null)
            {
                before(bitmapData.Height);
            }

            IntPtr Scan0 = bitmapData.Scan0;
            

            try
            {
                // Swaps row y with row Height - 1 - y, a top-to-bottom mirror. Only Height / 2
                // rows run, so with height 5 rows 0 and 4 and rows 1 and 3 swap and row 2 stays;
                // progress therefore ends near half of the value given to before.
                for (int y = 0; y < bitmapData.Height / 2; y++)
                {
                    byte* px1 = (byte*)Scan0 + y * bitmapData.Stride;
                    // bmp.Height equals bitmapData.Height here because the lock rectangle covers
                    // the whole bitmap.
                    byte* px2 = (byte*)Scan0 + (bmp.Height - 1 - y) * bitmapData.Stride;
                    for (int x = 0; x < bitmapData.Width; x++)
                    {
                        // Only the three color bytes are swapped; the fourth byte of 32bpp pixels
                        // stays in its original row.
                        byte red = px1[x * pixelSize + 2];
                        byte green = px1[x * pixelSize + 1]; ;
                        byte blue = px1[x * pixelSize];

                        byte red1 = px2[x * pixelSize + 2];
                        byte green1 = px2[x * pixelSize + 1]; ;
                        byte blue1 = px2[x * pixelSize];

                        px1[x * pixelSize + 2] = red1;
                        px1[x * pixelSize + 1] = green1;
                        px1[x * pixelSize] = blue1;

                        px2[x * pixelSize + 2] = red;
                        px2[x * pixelSize + 1] = green;
                        px2[x * pixelSize] = blue;

                    }
                    if (progress != null)
                    {
                        progress(y);
                    }
                }
            }
            finally
            {
                if (after != null)
                {
                    after();
                }
                bmp.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// Rotation of bitmap by 180
        /// </summary>
        /// <param name="bmp">Bitmap</param>
        /// <param name="before">Action will invoke before start processing, pass max value of progress there</param>
        /// <param name="progress">Update progress</param>
        /// <param name="after">Action will invoke after processing</param>
        public unsafe void Rotate180(Bitmap bmp, Action<int> before = null, Action<int> progress = null, Action after = null)
        {
            if ((bmp.PixelFormat != PixelFormat.Format24bppRgb) && (bmp.PixelFormat != PixelFormat.Format32bppArgb) && (bmp.PixelFormat != PixelFormat.Format32bppRgb))
            {
                // Non-24/32bpp formats are rotated by GDI+ with no callbacks.
                bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                return;
            }
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            pxf = bmp.PixelFormat;
            pixelSize = Image.GetPixelFormatSize(pxf) / 8;
            System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadWrite, pxf);

            if (before != null)
            {
                before(bitmapData.Height);
            }


            IntPtr Scan0 = bitmapData.Scan0;

            try
            {
                // (Height + 1) / 2 also visits the middle row of an odd height: with height 5, y
                // runs 0, 1, 2.
                for (int y = 0; y < (bitmapData.Height + 1) / 2; y++)
                {
                    byte* px1 = (byte*)Scan0 + y * bitmapData.Stride;
                    byte* px2 = (byte*)Scan0 + (bmp.Height - 1 - y) * bitmapData.Stride;
                    // For the middle row the two pointers meet, so only half the width is swapped;
                    // swapping the full width would swap each pair twice and undo the change. With
                    // width 5, x 0 and 1 trade with 4 and 3, and x 2 stays.
                    int width = px1 == px2 ? bitmapData.Width / 2 : bitmapData.Width;
                    for (int x = 0; x < width; x++)
                    {
                        byte red = px1[x * pixelSize + 2];
                        byte green = px1[x * pixelSize + 1];
                        byte blue = px1[x * pixelSize];

                        // Pixel x of the top row trades with pixel Width - 1 - x of the mirrored
                        // bottom row, turning the image 180 degrees.
                        byte red1 = px2[(bitmapData.Width - x - 1) * pixelSize + 2];
                        byte green1 = px2[(bitmapData.Width - x - 1) * pixelSize + 1];
                        byte blue1 = px2[(bitmapData.Width - x - 1) * pixelSize];

                        px1[x * pixelSize + 2] = red1;
                        px1[x * pixelSize + 1] = green1;
                        px1[x * pixelSize] = blue1;

                        px2[(bitmapData.Width - x - 1) * pixelSize + 2] = red;
                        px2[(bitmapData.Width - x - 1) * pixelSize + 1] = green;
                        px2[(bitmapData.Width - x - 1) * pixelSize] = blue;
                    }
                    if (progress != null)
                    {
                        progress(y);
                    }
                }
            }
            finally
            {
                if (after != null)
                {
                    after();
                }
                bmp.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// Nothing to release: locks are freed inside each method and the fields hold only values.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

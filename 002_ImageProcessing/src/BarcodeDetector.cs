/*
 * Finds barcodes in a bitmap with ZBar. It first scans the image as given, then, if nothing was
 * found and the matching flag is set, a binarized copy, then copies rotated both ways. The
 * constructor turns images under 24 bits per pixel into a 24-bit copy that the detector owns and
 * frees in Dispose; any other bitmap is used as it is and stays the caller's. Each pass packs the
 * bitmap into BGR bytes, wraps them in a ZBar image, converts that to grayscale and scans it with
 * EAN disabled and I25 and CODE39 tuned. DecodeAll returns the text of every symbol from the first
 * pass that finds any; Decode returns the text of the highest-quality symbol, or null.
 */
namespace ImageProcessing
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    using ZBar;

    using Bitmap = System.Drawing.Bitmap;
    using Image = System.Drawing.Image;
    using PixelFormat = System.Drawing.Imaging.PixelFormat;
    using Rectangle1 = System.Drawing.Rectangle;

    #endregion

    /// <summary>
    /// Обертка для детектора QR кодов
    /// </summary>
    public class BarcodeDetector : IDisposable
    {
        /// <summary>
        /// True only when the constructor made its own copy; Dispose frees Bitmap only in that
        /// case, so a bitmap passed in by the caller is never disposed here.
        /// </summary>
        private readonly bool _needDisposeImage;

        /// <summary>
        /// Bitmap для обработки, если нужно будет, то в нем производятся измнения
        /// </summary>
        public Bitmap Bitmap;

        /// <summary>
        /// bitmap must not be null, since its pixel format is read at once; set the Try flags after
        /// construction and before decoding.
        /// </summary>
        public BarcodeDetector(Bitmap bitmap)
        {
            // Formats such as 1 bpp monochrome or 8 bpp indexed give a size under 24 and are
            // redrawn; 24, 32 and 48 bit formats pass through unchanged.
            if (Image.GetPixelFormatSize(bitmap.PixelFormat) < 24)
            {
                // Если изображение меньше 24 бит на пиксель (черно-белое), тогда приводим к 24 битовой битмапе - баг ZBar находит не всегда
                // Если 24 бита на пиксель, то все ок
                var correct = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb);
                // Drawing through Graphics writes real RGB values into the new bitmap, whatever
                // the source format.
                using (Graphics graphics = Graphics.FromImage(correct))
                {
                    // With pixel units the destination rectangle equals the source size, so the
                    // copy is 1:1 and is not rescaled by the image's DPI.
                    graphics.PageUnit = GraphicsUnit.Pixel;
                    graphics.DrawImage(bitmap, new Rectangle1(new Point(0, 0), bitmap.Size));
                }

                Bitmap = correct;
                _needDisposeImage = true;
            }
            else
            {
                // The caller must keep this bitmap alive while the detector is used and must
                // dispose it itself.
                Bitmap = bitmap;
            }

            // По-умолчанию ничего не делаем с данными
            TryFindInBinaryImageIfNotFound = false;

            // По умолчанию не вращаем
            TryRotateImageAndSearchAgain = false;
            // Degrees; RotateAndSearch tries +10 and -10 with this default.
            RotationAngle = 10;

            // Для отладочного сообщения
            LoggerHelper.WriteMessageToLog(
                string.Format(
                    "BarcodeDetector Bitmap info: PixelFormat:{0};RawFormat:{1};PixelFormatSize:{2}",
                    Bitmap.PixelFormat,
                    Bitmap.RawFormat.Guid,
                    Image.GetPixelFormatSize(Bitmap.PixelFormat)),
                true);
        }

        /// <summary>
        /// Пробовать искать в бинарном изображении, если обычный метод ничего не нашел
        /// </summary>
        public bool TryFindInBinaryImageIfNotFound { get; set; }

        /// <summary>
        /// Пробовать вращать изображения влево и вправо на RotationAngle, если не найдено
        /// </summary>
        public bool TryRotateImageAndSearchAgain { get; set; }

        /// <summary>
        /// Угол поворота, при котором производится попытка распознания
        /// </summary>
        public float RotationAngle { get; set; }

        /// <summary>
        /// Returns null only for a null image; otherwise a list, which may be empty.
        /// </summary>
        private List<Symbol> Decode(Bitmap image)
        {
            if (image == null)
            {
                return null;
            }

            var zbarImage = new ZBar.Image();
            // The bytes are packed with no row padding, Width*3 per row, which is the layout the
            // BGR3 format below describes.
            byte[] data = GetCorrectBytes(image);
            zbarImage.Data = data;
            zbarImage.Width = (uint)image.Width;
            zbarImage.Height = (uint)image.Height;
            zbarImage.Format = ZBar.Image.FourCC('B', 'G', 'R', '3');

            List<ZBar.Symbol> results;
            using (var scanner = new ImageScanner())
            {
                // Все со всеми настройками использовать слишком долго, необходимо ограничить поиск штрих-кодов
                // EAN отключим
                scanner.SetConfiguration(SymbolType.EAN8, ZBar.Config.Enable, 0);
                scanner.SetConfiguration(SymbolType.EAN13, ZBar.Config.Enable, 0);

                // I25 codes shorter than 10 characters are not reported.
                scanner.SetConfiguration(SymbolType.I25, ZBar.Config.Enable, 1);
                scanner.SetConfiguration(SymbolType.I25, ZBar.Config.MinimumLength, 10);
                scanner.SetConfiguration(SymbolType.I25, ZBar.Config.ASCII, 1);

                // CODE39 is read in full ASCII with the check character neither added nor emitted,
                // for lengths 1 to 50.
                scanner.SetConfiguration(SymbolType.CODE39, ZBar.Config.Enable, 1);
                scanner.SetConfiguration(SymbolType.CODE39, ZBar.Config.EmitCheck, 0);
                scanner.SetConfiguration(SymbolType.CODE39, ZBar.Config.ASCII, 1);
                scanner.SetConfiguration(SymbolType.CODE39, ZBar.Config.AddCheck, 0);
                scanner.SetConfiguration(SymbolType.CODE39, ZBar.Config.MinimumLength, 1);
                scanner.SetConfiguration(SymbolType.CODE39, ZBar.Config.MaximumLength, 50);  // максимальная длина

                // Y800 is ZBar's 8-bit grayscale format, and the scan runs on it; the symbols are
                // put into a list before the converted image is disposed.
                using (var grayscale = zbarImage.Convert(ZBar.Image.FourCC('Y', '8', '0', '0')))
                {
                    // scan the Image for barcodes
                    scanner.Scan(grayscale);
                    // extract results
                    results = new List<ZBar.Symbol>(grayscale.Symbols);
                }
            }

            zbarImage.Dispose();
            zbarImage = null;
            return results;
        }

        /// <summary>
        /// Works only on 24 or 32 bit RGB (with or without alpha), which the constructor's
        /// conversion normally ensures; other formats give an empty list.
        /// </summary>
        private List<Symbol> DecodeFromBinaryImage()
        {
            // Other formats return this empty list, so callers can test Count without checking for
            // null.
            var symbols = new List<Symbol>();

            if (Bitmap.PixelFormat == PixelFormat.Format24bppRgb ||
                Bitmap.PixelFormat == PixelFormat.Format32bppRgb ||
                Bitmap.PixelFormat == PixelFormat.Format32bppArgb)
            {
                // Working on a copy leaves Bitmap untouched for the rotation pass that may follow.
                using (var clone = new Bitmap(Bitmap))
                {
                    // The white range 135 to 255 goes straight into the binarization.
                    var imgC = new ImageCorrection(
                        new ProcessingSettings { ColorWhiteMin = 135, ColorWhiteMax = 255 }, clone);
                    try
                    {
                        imgC.ToGrayScale();

                        // binarization
                        imgC.DoBinarization();
                    }
                    finally
                    {
                        // ImageCorrection.Dispose does not free the clone; the using block frees
                        // it after decoding.
                        if (imgC != null)
                        {
                            imgC.Dispose();
                        }
                    }

                    // This runs after the corrector is disposed but inside the using block, so the
                    // clone is still alive.
                    symbols = Decode(clone);
                }
            }

            return symbols;
        }

        /// <summary>
        /// Both rotations are decoded and merged, so a code found at both angles appears twice.
        /// </summary>
        private List<Symbol> RotateAndSearch()
        {
            var symbols = new List<Symbol>();

            // Ищем под углом
            Bitmap rotateLeft = ImageHelper.RotateImage(Bitmap, RotationAngle);
            // A negative angle turns the other way; RotateImage keeps the original size, so
            // rotated corners are cropped.
            Bitmap rotateRight = ImageHelper.RotateImage(Bitmap, -RotationAngle);
            symbols.AddRange(Decode(rotateLeft));
            symbols.AddRange(Decode(rotateRight));
            rotateLeft.Dispose();
            rotateRight.Dispose();

            return symbols;
        }

        /// <summary>
        /// Декодирование изображения, возвращает массив декодированных значений
        /// </summary>
        public string[] DecodeAll()
        {
            // Each fallback runs only if the step before found nothing: first binarization, then
            // rotation.
            List<Symbol> results = Decode(Bitmap);
            if (results.Count == 0 && TryFindInBinaryImageIfNotFound)
            {
                results = DecodeFromBinaryImage();
            }

            if (results.Count == 0 && TryRotateImageAndSearchAgain)
            {
                results = RotateAndSearch();
            }

            // Duplicates from the two rotations are kept in the array.
            return results.Select(s => s.Data).ToArray();
        }
        
        /// <summary>
        /// Старый метод, возвращает одно значение
        /// </summary>
        public string Decode()
        {
            // Пробуем на обычном изображении
            List<Symbol> results = Decode(Bitmap);
            // Stays null when no pass finds a symbol.
            string result = null;

            // Ничего нет - пробуем на обработанном ЧБ
            if (results.Count == 0 && TryFindInBinaryImageIfNotFound)
            {
                results = DecodeFromBinaryImage();
            }

            // Ничего нет - пробуем на изображении под углом
            if (results.Count == 0 && TryRotateImageAndSearchAgain)
            {
                results = RotateAndSearch();
            }

            // The strict comparison keeps the earlier symbol on ties; for qualities 1, 3, 3 the
            // first 3 wins.
            if (results.Count > 0)
            {
                Symbol symbol = results[0];
                foreach (Symbol currentSymbol in results)
                {
                    if (currentSymbol.Quality > symbol.Quality)
                    {
                        symbol = currentSymbol;
                    }
                }

                result = symbol.Data;
            }

            return result;
        }

        /// <summary>
        /// Конвертация картинки в байты
        /// </summary>
        private static byte[] ConvertBitmap(Bitmap bitmap)
        {
            // Locking as 24bppRgb makes GDI+ supply 3 bytes per pixel; the copy includes row
            // padding, so width 10 gives stride 32: 30 pixel bytes plus 2 pad bytes per row.
            BitmapData bmpd = null;
            byte[] data = null;

            try
            {
                bmpd = bitmap.LockBits(
                    new Rectangle1(0, 0, bitmap.Width, bitmap.Height),
                    ImageLockMode.ReadOnly,
                    PixelFormat.Format24bppRgb);

                int length = bmpd.Height * bmpd.Stride;
                data = new byte[length];
                Marshal.Copy(bmpd.Scan0, data, 0, length);
            }
            finally
            {
                // bmpd is non-null only if LockBits succeeded, so there is nothing to unlock
                // otherwise.
                if (bmpd != null)
                {
                    bitmap.UnlockBits(bmpd);
                }
            }

            return data;
        }

        /// <summary>
        /// Does nothing for a bitmap supplied by the caller.
        /// </summary>
        public void Dispose()
        {
            if (_needDisposeImage)
            {
                Bitmap.Dispose();
            }
        }

        /// <summary>
        /// Needs unsafe compilation; the result is 3 bytes per pixel with row padding dropped, so a
        /// 10x2 image gives 60 bytes although its stride is 32.
        /// </summary>
        public unsafe byte[] GetCorrectBytes(Bitmap bmp)
        {
            const int NumberOfSolidChanels = 3;

            PixelFormat format = PixelFormat.Format24bppRgb;
            Rectangle1 rect = new Rectangle1(0, 0, bmp.Width, bmp.Height);
            // Requesting 24bppRgb has GDI+ convert 32-bit sources to 3 bytes per pixel for this
            // lock.
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, format);
            IntPtr ptr = bmpData.Scan0;
            var buffor = new byte[bmp.Width * bmp.Height * 3];
            int i = 0;
            try
            {
                for (int line = 0; line < bmpData.Height; line++)
                {
                    // Each row starts Stride bytes after the one before, which skips the padding
                    // at the end of each row.
                    byte* row = (byte*)((byte*)ptr + line * bmpData.Stride);
                    for (int pixel = 0; pixel < bmpData.Width; pixel += 1)
                    {
                        // синий канал
                        buffor[i++] = *(row + (pixel * NumberOfSolidChanels));

                        // зеленый канал
                        buffor[i++] = *(row + (pixel * NumberOfSolidChanels + 1));

                        // красный канал
                        buffor[i++] = *(row + (pixel * NumberOfSolidChanels + 2));
                    }
                }
            }
            finally
            {
                bmp.UnlockBits(bmpData);
            }

            return buffor;
        }
    }
}

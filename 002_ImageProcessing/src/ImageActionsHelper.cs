namespace ImageProcessing
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;

    /// <summary>
    /// Изменение размера и вырезание частей изображения
    /// </summary>
    public static class ImageActionsHelper
    {
        /// <summary>
        /// Уменьшенное (увеличенное) изображение в виде JPEG в строке Base64, см. ResizeImage
        /// </summary>
        public static string ResizeImageToBase64String(byte[] data, ref int imageWidth, ref int imageHeight)
        {
            return Convert.ToBase64String(ResizeImage(data, ref imageWidth, ref imageHeight, 0));
        }

        /// <summary>
        /// Вписывает изображение в imageWidth x imageHeight с сохранением пропорций, большая сторона
        /// не больше maxResolution (если он больше 0); возвращает JPEG, в imageWidth и imageHeight - новый размер
        /// </summary>
        public static byte[] ResizeImage(byte[] data, ref int imageWidth, ref int imageHeight, int maxResolution)
        {
            using (var image = ImageHelper.LoadBitmap(data))
            {
                double k = Math.Min((double)imageWidth / image.Width, (double)imageHeight / image.Height);
                if (maxResolution > 0)
                {
                    k = Math.Min(k, (double)maxResolution / Math.Max(image.Width, image.Height));
                }

                imageWidth = Math.Max(1, (int)(image.Width * k));
                imageHeight = Math.Max(1, (int)(image.Height * k));
                using (var resized = new Bitmap(imageWidth, imageHeight, PixelFormat.Format24bppRgb))
                {
                    using (var graphics = Graphics.FromImage(resized))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(image, 0, 0, imageWidth, imageHeight);
                    }

                    return ToJpegBytes(resized);
                }
            }
        }

        /// <summary>
        /// Вырезает прямоугольник cropRec, возвращает JPEG
        /// </summary>
        public static byte[] CropImage(byte[] data, Rectangle cropRec)
        {
            using (var image = (Bitmap)ImageHelper.LoadBitmap(data))
            using (var cropped = GetBitmapFromRect(image, cropRec))
            {
                return ToJpegBytes(cropped);
            }
        }

        /// <summary>
        /// Новая 24-битная картинка с частью rect исходной
        /// </summary>
        public static Bitmap GetBitmapFromRect(Bitmap image, Rectangle rect)
        {
            var result = new Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.DrawImage(image, new Rectangle(0, 0, rect.Width, rect.Height), rect, GraphicsUnit.Pixel);
            }

            return result;
        }

        private static byte[] ToJpegBytes(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}

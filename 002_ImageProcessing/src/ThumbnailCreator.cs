namespace ImageProcessing
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;

    /// <summary>
    /// Создание превью файла изображения размером DesiredSize
    /// </summary>
    public class ThumbnailCreator : IDisposable
    {
        public ThumbnailCreator()
        {
            CanDisposeImage = true;
        }

        /// <summary>
        /// Размер превью
        /// </summary>
        public Size DesiredSize { get; set; }

        /// <summary>
        /// Превью, созданное GetThumbNail
        /// </summary>
        public Bitmap ThumbNail { get; private set; }

        /// <summary>
        /// Освобождать ли ThumbNail в Dispose; false, если превью передано дальше
        /// </summary>
        public bool CanDisposeImage { get; set; }

        /// <summary>
        /// Рисует изображение из файла в ThumbNail размером DesiredSize; файл после этого не занят
        /// </summary>
        public void GetThumbNail(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var image = Image.FromStream(stream))
            {
                var thumbNail = new Bitmap(DesiredSize.Width, DesiredSize.Height);
                using (var graphics = Graphics.FromImage(thumbNail))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, new Rectangle(Point.Empty, DesiredSize));
                }

                ThumbNail = thumbNail;
            }
        }

        public void Dispose()
        {
            if (CanDisposeImage && ThumbNail != null)
            {
                ThumbNail.Dispose();
            }
        }
    }
}

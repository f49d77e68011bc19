/*
 * Holds an image's dimensions, horizontal DPI, byte size and pixel format; the setters for the
 * first three are internal, so only this assembly fills them.
 */
namespace ImageProcessing
{
    using System.Drawing;
    using System.Drawing.Imaging;

    /// <summary>
    /// Описание картинки
    /// </summary>
    public class ImageDescription
    {
        public Size Dimension { get; internal set; }

        /// <summary>
        /// Точек на дюйм
        /// </summary>
        public int Dpi { get; internal set; }

        /// <summary>
        /// Размер в байтах
        /// </summary>
        public long Size { get; internal set; }

        public PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// Uses the largest 1024-based unit the size reaches, rounded to two decimals: 1536 gives
        /// "1.5 Kb", 1048576 gives "1 Mb", 500 gives "500 b"; the decimal separator follows the
        /// current culture.
        /// </summary>
        public string SizeToString()
        {
            double size = System.Convert.ToDouble(this.Size);
            if (size >= System.Math.Pow(1024, 3))
            {
                return System.Math.Round(size / System.Math.Pow(1024, 3), 2) + " Gb";
            }

            if (size >= System.Math.Pow(1024, 2))
            {
                return System.Math.Round(size / System.Math.Pow(1024, 2), 2) + " Mb";
            }

            if (size >= 1024)
            {
                return System.Math.Round((size / 1024), 2) + " Kb";
            }

            return size + " b";
        }
    }
}

/*
 * Pairs a bitmap with threshold and gamma settings and optional progress callbacks, and passes
 * each operation to one Processor. BarcodeDetector builds it with settings and a cloned image,
 * then calls gray conversion followed by binarization on that clone.
 */
namespace ImageProcessing
{
    using System;
    using System.Drawing;

    /// <summary>
    /// Коррекция изображения
    /// </summary>
    public class ImageCorrection : IDisposable
    {
        /// <summary>
        /// One processor per instance, shared by all the operations.
        /// </summary>
        private readonly Processor imageProcess = new Processor();

        public ImageCorrection(ProcessingSettings parameters, Bitmap image)
        {
            this.Settings = parameters;
            this.Image = image;
        }

        /// <summary>
        /// Settings and Image stay null here; set them before calling operations, because
        /// DoBinarization and HammaCorrection read Settings.
        /// </summary>
        public ImageCorrection(Action<int> before, Action<int> progress, Action after)
        {
            this.Before = before;
            this.Progress = progress;
            this.After = after;
        }

        public ProcessingSettings Settings { get; set; }

        public Bitmap Image { get; set; }

        public Action<int> Before { get; set; }

        public Action<int> Progress { get; set; }

        public Action After { get; set; }

        public void ToGrayScale()
        {
            // Null is passed for all three callbacks, so this step reports no progress even if
            // they are set.
            this.imageProcess.ToGrayBitmap(this.Image, null, null, null);
        }

        public void DoBinarization()
        {
            this.imageProcess.Binarization(
                this.Image, 
                this.Settings.ColorWhiteMin, 
                this.Settings.ColorWhiteMax, 
                this.Before, 
                this.Progress, 
                this.After);
        }

        public void HammaCorrection()
        {
            this.imageProcess.HammaProcessing(
                this.Image, this.Settings.C, this.Settings.Hamma, this.Before, this.Progress, this.After);
        }

        public void MedianFilter()
        {
            this.imageProcess.MedianFilter(this.Image);
        }

        /// <summary>
        /// Works on the bitmap argument, not on Image.
        /// </summary>
        public int[,] GetImageBrightness(Bitmap bitmap)
        {
            return imageProcess.CalcBrightness(bitmap);
        }
        
        public bool IsBlankImage()
        {
            return imageProcess.IsBlankImage(this.Image, this.Before, this.Progress, this.After);
        }

        public void RotateFlipByY()
        {
            this.imageProcess.RotateFlipByY(this.Image, this.Before, this.Progress, this.After);
        }

        public void Invertion()
        {
            this.imageProcess.Invert(this.Image, this.Before, this.Progress, this.After);
        }

        /// <summary>
        /// Does not dispose Image, which stays owned by the caller; each call forces a full garbage
        /// collection.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            GC.Collect();
        }
    }
}

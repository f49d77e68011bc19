namespace ImageProcessing
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;

    /// <summary>
    /// Хелпер на работу с рисунками
    /// </summary>
    public class ImageHelper
    {
        public static Image LoadBitmap(string file_name)
        {
            // The image keeps reading its stream for its whole life, so it gets the file's bytes in
            // a MemoryStream of its own, and the file itself stays unlocked.
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(file_name)), true, false);
        }

        public static Image LoadBitmap(byte[] data)
        {
            // The MemoryStream is left open, because GDI+ can still need the stream for the life
            // of the Image.
            return Image.FromStream(new MemoryStream(data), true, false);
        }

        /// <summary>
        /// Сохранение файла
        /// </summary>
        public static void SaveImage(Image changedImage, string fullName, string mimeType = "")
        {
            if (string.IsNullOrEmpty(fullName))
            {
                return;
            }

            try
            {
                // When no MIME type is given, JPEG is assumed, so the first branch always matches
                // in that case.
                string mime = !string.IsNullOrEmpty(mimeType) ? mimeType : "image/jpeg";

                // JPEG is checked first, so if the image is JPEG or the MIME says JPEG, JPEG
                // always wins over other formats.
                if (changedImage.RawFormat.Guid == ImageFormat.Jpeg.Guid || mime == "image/jpeg" ||
                    mime == "image/pjpeg")
                {
                    changedImage.Save(fullName, ImageFormat.Jpeg);
                }
                else if (changedImage.RawFormat.Guid == ImageFormat.Bmp.Guid || mime == "image/bmp")
                {
                    changedImage.Save(fullName, ImageFormat.Bmp);
                }
                else if (changedImage.RawFormat.Guid == ImageFormat.Emf.Guid)
                {
                    changedImage.Save(fullName, ImageFormat.Emf);
                }
                else if (changedImage.RawFormat.Guid == ImageFormat.Exif.Guid)
                {
                    changedImage.Save(fullName, ImageFormat.Exif);
                }
                else if (changedImage.RawFormat.Guid == ImageFormat.Gif.Guid || mime == "image/gif")
                {
                    changedImage.Save(fullName, ImageFormat.Gif);
                }
                else if (changedImage.RawFormat.Guid == ImageFormat.Icon.Guid)
                {
                    changedImage.Save(fullName, ImageFormat.Icon);
                }
                else if (changedImage.RawFormat.Guid == ImageFormat.Png.Guid || mime == "image/png")
                {
                    changedImage.Save(fullName, ImageFormat.Png);
                }
                else if (changedImage.RawFormat.Guid == ImageFormat.Tiff.Guid || mime == "image/tiff")
                {
                    changedImage.Save(fullName, ImageFormat.Tiff);
                }
                else if (changedImage.RawFormat.Guid == ImageFormat.Wmf.Guid)
                {
                    changedImage.Save(fullName, ImageFormat.Wmf);
                }
                else if (changedImage.RawFormat.Guid == ImageFormat.MemoryBmp.Guid)
                {
                    changedImage.Save(fullName, ImageFormat.MemoryBmp);
                }
                else
                {
                    // Formats not listed are saved back in their own raw format.
                    changedImage.Save(fullName, changedImage.RawFormat);
                }
            }
            catch (IOException)
            {
                // A locked file or a full disk goes to the caller, which must not take it as saved.
                throw;
            }
            catch (Exception)
            {
                // provide default formats
                try
                {
                    // On any other error a JPEG save is tried, and if that also fails a save with
                    // the default encoder.
                    changedImage.Save(fullName, ImageFormat.Jpeg);
                }
                catch
                {
                    changedImage.Save(fullName);
                }
            }
        }

        /// <summary>
        /// Получение превью с камеры
        /// </summary>
        public static Image GetThumbnail(string path)
        {
            // The Image and the stream are both closed on each path that returns, before the
            // thumbnail bytes are used.
            FileStream FS = File.OpenRead(path);
            Image img;
            try
            {
                img = Image.FromStream(FS, false, false);
            }
            catch
            {
                // A file that is no image is closed before the error goes on.
                FS.Close();
                throw;
            }

            bool thumbnailPresent = false;
            for (int i = 0; i < img.PropertyIdList.Length; i++)
            {
                // 0x501b is the EXIF tag that holds the thumbnail image data.
                if (img.PropertyIdList[i] == 0x501b) // 0x501b = thumbnail of a photo taken
                {
                    thumbnailPresent = true;
                    break;
                }
            }

            if (!thumbnailPresent)
            {
                FS.Close();
                img.Dispose();
                return null;
            }

            PropertyItem thumbnail = img.GetPropertyItem(0x501b);
            FS.Close();
            img.Dispose();

            //Adding the last bits of image data
            var thumbbytes = thumbnail.Value;
            // This stream is not disposed here, because the Image returned needs it open for its
            // whole life.
            var stream = new MemoryStream(thumbbytes.Length);
            stream.Write(thumbbytes, 0, thumbbytes.Length);

            return Image.FromStream(stream);
        }

        public static Size GetImageDimension(string path)
        {
            var dimension = Size.Empty;

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // With validation off, only the header is read, enough to get width and height.
                using (Image img = Image.FromStream(fs, false, false))
                {
                    dimension.Width = img.Width;
                    dimension.Height = img.Height;
                }
            }

            return dimension;
        }

        public static ImageDescription GetImageDescription(string path)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (Image img = Image.FromStream(fs, false, false))
                {
                    var imageDescription = GetImageDescription(img);
                    // The file length is the size on disk in bytes, not the size of the decoded
                    // pixels.
                    imageDescription.Size = fs.Length; // размер файла
                    return imageDescription;
                }
            }
        }

        public static ImageDescription GetImageDescription(Image img)
        {
            return new ImageDescription
                       {
                           Dimension = img.Size,
                           Dpi = Convert.ToInt32(img.HorizontalResolution),
                           PixelFormat = img.PixelFormat
                       };
        }

        /// <summary>
        /// Поворачиваем картинку на определенный угол без искажений
        /// </summary>
        /// <param name="bmp">bitmap</param>
        /// <param name="angle">требуемый угол поворота</param>
        /// <param name="bkColor">цвет фона</param>
        /// <returns>Возвращает повернутую картинку</returns>
        public static Bitmap RotateImg(Bitmap bmp, float angle, Color bkColor)
        {
            // Определяем исходные размеры картинки
            int w = bmp.Width;
            int h = bmp.Height;

            // Определяем это прозрачный цвет или нет, для правильного формата output картинки
            PixelFormat pf;
            // A transparent background needs an alpha channel, and Graphics cannot draw on an
            // indexed format, so 32bppArgb is used for both; otherwise the source format is kept.
            if (bkColor == Color.Transparent || (bmp.PixelFormat & PixelFormat.Indexed) != 0)
            {
                pf = PixelFormat.Format32bppArgb;
            }
            else
            {
                pf = bmp.PixelFormat;
            }

            // Создаем рисунок в виде массива точек, по которым будет строиться исходная картинка
            GraphicsPath path = new GraphicsPath();
            // The rotated bounds of the full rectangle give the output size, so no corner is cut
            // off.
            path.AddRectangle(new RectangleF(0f, 0f, w, h));

            // Матрица преобразований
            Matrix mtrx = new Matrix();
            mtrx.Rotate(angle);

            // Вычисляем габаритный прямоугольник output рисунка
            RectangleF rct = path.GetBounds(mtrx);
            path.Dispose();
            mtrx.Dispose();

            // Создайм выходной контейнер – картинку, размера output рисунка
            Bitmap tmp = new Bitmap(Convert.ToInt32(rct.Width), Convert.ToInt32(rct.Height), pf);

            using (var gr = Graphics.FromImage(tmp))
            {
                // Закраска фона
                gr.Clear(bkColor);

                // Выставляем матрицу изменений input рисунка
                gr.TranslateTransform(-rct.X, -rct.Y);
                gr.RotateTransform(angle);

                // Приемы изображения графики (качество)
                gr.CompositingQuality = CompositingQuality.HighQuality;
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.InterpolationMode = InterpolationMode.HighQualityBilinear;

                // Выводим преобразованный input рисунок
                gr.DrawImageUnscaled(bmp, 0, 0);
            }

            return tmp;
        }

        /// <summary>
        /// Поворачиваем картинку на определенный угол без искажений
        /// </summary>
        /// <param name="img">bitmap</param>
        /// <param name="rotationAngle">требуемый угол поворота</param>
        /// <returns>Возвращает повернутую картинку</returns>
        public static Bitmap RotateImage(Bitmap img, float rotationAngle)
        {
            //create an empty Bitmap image
            var bmp = new Bitmap(img.Width, img.Height);

            //turn the Bitmap into a Graphics object
            var gfx = Graphics.FromImage(bmp);

            //now we set the rotation point to the center of our image
            gfx.TranslateTransform(bmp.Width / 2f, bmp.Height / 2f);

            //now rotate the image
            gfx.RotateTransform(rotationAngle);

            // Rotating about the centre on a canvas the same size means the corners fall outside
            // and are lost.
            gfx.TranslateTransform(-(float)bmp.Width / 2f, -(float)bmp.Height / 2f);

            // Приемы изображения графики (качество)
            gfx.InterpolationMode = InterpolationMode.HighQualityBilinear;

            // let's draw the original image onto our graphic object
            gfx.DrawImage(img, new Point(0, 0));

            gfx.Dispose();

            return bmp;
        }

        /// <summary>
        /// Сохранить картинку по заданному имени
        /// </summary>
        public static bool SaveBmpToFile(Bitmap bmpToSave, string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || bmpToSave == null)
            {
                return false;
            }

            bmpToSave.Save(fileName);
            return true;
        }

        /// <summary>
        /// Конвертация картинки в массив байт
        /// </summary>
        public static byte[] ImageToByteArray(Image imageIn)
        {
            var converter = new ImageConverter();
            return (byte[])converter.ConvertTo(imageIn, typeof(byte[]));
        }

        /// <summary>
        /// Переводит в bitmap, является ли картинка jpeg
        /// </summary>
        /// <param name="ignoreIndexedBitmap"> игнорирует индексные битмапки - они все равно не сохранятюся в жпег </param>
        public static bool ToJpegFormat(Image image, out Bitmap jpegBmp, out MemoryStream ms, bool ignoreIndexedBitmap = false)
        {
            if (image.RawFormat.Guid != ImageFormat.Jpeg.Guid)
            {
                // This runs for every non-JPEG image, unless ignoreIndexedBitmap is set, in which
                // case it runs only for those of 24 bits or more.
                if ((ignoreIndexedBitmap && Image.GetPixelFormatSize(image.PixelFormat) >= 24) || !ignoreIndexedBitmap)
                {
                    // PixelFormatSize: 1 - монохром, 8 - индексный палитровый 
                    // PixelFormat - для них жпег они не умеет, но код ZBar позволяет распознавать монохром
                    // try converting to JPEG
                    ms = new MemoryStream();
                    image.Save(ms, ImageFormat.Jpeg);
                    // The caller must keep ms open for as long as jpegBmp is used, and dispose it
                    // afterwards.
                    var bitmap = Image.FromStream(ms) as Bitmap;
                    if (bitmap != null)
                    {
                        jpegBmp = bitmap;
                        return true;
                    }

                    jpegBmp = null;
                    return false;
                }
            }

            ms = null;
            jpegBmp = null;
            return false;
        }
    }
}

/*
 * Wraps one multi-page TIFF that is loaded once and held open, and hands out its pages as JPEG
 * images, thumbnails, byte arrays or per-page TIFF files. It can also rebuild a multi-page TIFF
 * from a list of page files. The instance methods all work on the shared img by selecting a frame
 * and then saving it, so each result depends on the frame selected just before the save. The page
 * count is computed on first use and cached. ConvertTiff and RemovePage split the pages into
 * TempFolder and then reassemble them, so TempFolder should be set before calling either. The
 * static methods open the file through their own stream and do not use any instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ImageProcessing
{
    /// <summary>
    /// Holds img for the life of the instance; after Dispose every instance method works on a
    /// disposed image.
    /// </summary>
    public class TiffHelper : IDisposable
    {
        #region Private fields.
        /// <summary>
        /// Loaded from tiffFile in the constructor and never replaced; instance methods change its
        /// active frame before reading from it.
        /// </summary>
        private readonly Image img;
        private string tiffFile;
        /// <summary>
        /// Stays null until pageNumber is first read, then holds the frame count; it is never
        /// reset, since img never changes.
        /// </summary>
        private int? _pageNumber;
        /// <summary>
        /// Read only by ConvertTiff and RemovePage as the split target; when unset, the built paths
        /// begin with a bare backslash.
        /// </summary>
        private string tempFolder;
        #endregion Private fields

        #region Private properties
        /// <summary>
        /// Counts frames on first access and returns the cached value afterwards.
        /// </summary>
        private int pageNumber
        {
            get
            {
                if (!_pageNumber.HasValue)
                {
                    _pageNumber = GetPageNumber();
                }
                return _pageNumber.Value;
            }            
        }
        #endregion Private properties

        #region Constructors
        /// <summary>
        /// Image.FromFile decodes the file at once, so a missing or unreadable file throws here
        /// rather than on a later call.
        /// </summary>
        public TiffHelper(string tiffFile)
        {
            this.tiffFile = tiffFile;
            img = Image.FromFile(this.tiffFile);
        }
        #endregion Constructors

        #region Static methods

        /// <summary>
        /// Opens a separate read stream with FileShare.Read and loads without color management or
        /// data validation, then counts frames along the first listed dimension.
        /// </summary>
        public static int GetTiffPageCount(string tiffFile)
        {
            var pages = 0;
            using (var stream = new FileStream(tiffFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var image = Image.FromStream(stream, false, false))
            {
                // The first listed frame dimension is treated as the page dimension throughout
                // this class.
                var dimension = new FrameDimension(image.FrameDimensionsList[0]);
                pages = image.GetFrameCount(dimension);
            }
            return pages;
        }

        /// <summary>
        /// Counts frames on an image the caller already holds; the caller keeps ownership and the
        /// image is not disposed.
        /// </summary>
        public static int GetTiffPageCount(Image image)
        {
            var page = 0;
            var dimension = new FrameDimension(image.FrameDimensionsList[0]);
            page = image.GetFrameCount(dimension);
            return page;
        }

        /// <summary>
        /// Returns one zero-based page as the bytes of a standalone LZW-compressed TIFF; pageNum
        /// goes to SelectActiveFrame without a range check.
        /// </summary>
        public static byte[] GetTiffPageArray(string tiffFile, int pageNum)
        {
            using (var tiffFileStrm = new FileStream(tiffFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var tiffEncoder = Encoder.Compression;
                var tiffCompression = EncoderValue.CompressionLZW;

                using (var memoryStrm = new MemoryStream())
                using (var image = Image.FromStream(tiffFileStrm, false, false))
                {
                    var dimension = new FrameDimension(image.FrameDimensionsList[0]);
                    // Selecting the frame decides which page is copied; libgdiplus saves every
                    // frame of a multi-page image, so only the copy is saved.
                    image.SelectActiveFrame(dimension, pageNum);

                    var parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(tiffEncoder, (long)tiffCompression);

                    ImageCodecInfo info = GetEncoderInfo("image/tiff");
                    using (var page = new Bitmap(image))
                        page.Save(memoryStrm, info, parameters);

                    // ToArray copies the whole buffer whatever the stream position is, so no
                    // rewind is needed.
                    return memoryStrm.ToArray();
                }
            }
        }

        /// <summary>
        /// Scans the installed encoders for an exact, case-sensitive MIME match and throws a plain
        /// Exception when none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (var j = 0; j < encoders.Length; j++)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return encoders[j];
                }
            }
            throw new Exception(mimeType + " mime type not found in ImageCodecInfo");
        }
        #endregion Static methods

        #region Properties

        public string TiffFile
        {
            get { return tiffFile; }
            private set { tiffFile = value; }
        }

        /// <summary>
        /// Total number of pages rather than a current page index; the first read triggers the
        /// frame count.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return pageNumber;
            }
        }

        public string TempFolder
        {
            get { return tempFolder; }
            set { tempFolder = value; }
        }

        #endregion Properties

        #region Methods
        
        /// <summary>
        /// Re-encodes every page with the given compression by splitting into TempFolder and
        /// merging into outpuFile; a one-page file is copied instead, so its compression stays as
        /// it was.
        /// </summary>
        public void ConvertTiff(string outpuFile, EncoderValue encoder)
        {
            var coll = SplitTiffImage(tempFolder, encoder);
            AddImageToTiff(coll, outpuFile, encoder);
        }

        /// <summary>
        /// Releases the loaded image; any later thumbnail, image or split call on this instance
        /// fails.
        /// </summary>
        public void Dispose()
        {
            img.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Produces one JPEG-decoded thumbnail per page, in page order; the caller owns and should
        /// dispose every image in the list.
        /// </summary>
        public List<Image> GetAllThumbnail(Size size, int dpi = 72)
        {
            var imageList = new List<Image>();
            var width = size.Width;
            var height = size.Height;
            var dimension = new FrameDimension(img.FrameDimensionsList[0]);
            var frame = 0;
            MemoryStream mstream = null;
            Image image = null;
            try
            {
                for (var i = 0; i < pageNumber; i++)
                {
                    mstream = new MemoryStream();
                    img.SelectActiveFrame(dimension, frame);
                    // GetThumbnailImage scales to exactly width by height, so the page aspect
                    // ratio is not kept.
                    var bitmap = (Bitmap)img.GetThumbnailImage(width, height, null, IntPtr.Zero);
                    // Changes only the DPI metadata; the pixel size stays width by height.
                    bitmap.SetResolution(dpi, dpi);
                    bitmap.Save(mstream, ImageFormat.Jpeg);
                    bitmap.Dispose();
                    // Reloading from the JPEG stream gives an image that no longer depends on img,
                    // so later frame changes don't alter it.
                    image = Image.FromStream(mstream);
                    imageList.Add(image);
                    frame++;
                }
            }
            catch (Exception)
            {
                if (image != null) image.Dispose();
                throw;
            }
            finally
            {
                // A returned image keeps its stream open, as it needs the stream for its life.
                if (mstream != null && image == null)
                    mstream.Close();
            }
            return imageList;
        }

        /// <summary>
        /// Single-page form of GetAllThumbnail; pageNum is zero-based and passed to
        /// SelectActiveFrame unchecked.
        /// </summary>
        public Image GetThumbnail(int pageNum, Size size, int dpi = 72)
        {
            MemoryStream mstream = null;
            Image image = null;
            try
            {
                mstream = new MemoryStream();
                var dimension = new FrameDimension(img.FrameDimensionsList[0]);
                img.SelectActiveFrame(dimension, pageNum);
                var width = size.Width;
                var height = size.Height;
                var bitmap = (Bitmap)img.GetThumbnailImage(width, height, null, IntPtr.Zero);
                bitmap.SetResolution(dpi, dpi);
                bitmap.Save(mstream, ImageFormat.Jpeg);
                bitmap.Dispose();
                image = Image.FromStream(mstream);
                return image;
            }
            catch (Exception)
            {
                if (image != null) image.Dispose();
                throw;
            }
            finally
            {
                // A returned image keeps its stream open, as it needs the stream for its life.
                if (mstream != null && image == null)
                    mstream.Close();
            }
        }

        /// <summary>
        /// Returns every page at full size, re-encoded as lossy JPEG, one image per page; the
        /// caller disposes each one.
        /// </summary>
        public List<Image> GetAllImages()
        {
            var imageList = new List<Image>();
            var dimension = new FrameDimension(img.FrameDimensionsList[0]);
            var frame = 0;
            MemoryStream mstream = null;
            Image image = null;
            try
            {
                for (var i = 0; i < pageNumber; i++)
                {
                    mstream = new MemoryStream();
                    img.SelectActiveFrame(dimension, frame);
                    // JPEG holds one frame, so this writes only the page just selected.
                    img.Save(mstream, ImageFormat.Jpeg);
                    image = Image.FromStream(mstream);
                    imageList.Add(image);
                    frame++;
                }
            }
            catch (Exception)
            {
                if (image != null) image.Dispose();
                throw;
            }
            finally
            {
                // A returned image keeps its stream open, as it needs the stream for its life.
                if (mstream != null && image == null)
                    mstream.Close();
            }
            return imageList;
        }

        /// <summary>
        /// Full-size JPEG copy of one zero-based page; the caller disposes it.
        /// </summary>
        public Image GetImage(int pageNum)
        {
            MemoryStream mstream = null;
            Image image = null;
            try
            {
                mstream = new MemoryStream();
                var dimension = new FrameDimension(img.FrameDimensionsList[0]);
                img.SelectActiveFrame(dimension, pageNum);
                img.Save(mstream, ImageFormat.Jpeg);
                image = Image.FromStream(mstream);
                return image;
            }
            catch (Exception)
            {
                if (image != null) image.Dispose();
                throw;
            }
            finally
            {
                // A returned image keeps its stream open, as it needs the stream for its life.
                if (mstream != null && image == null)
                    mstream.Close();
            }
        }

        /// <summary>
        /// Returns the page's JPEG bytes instead of an Image, so the stream can be closed in
        /// finally.
        /// </summary>
        public byte[] GetImageArray(int pageNum)
        {
            MemoryStream mstream = null;
            try
            {
                mstream = new MemoryStream();
                var dimension = new FrameDimension(img.FrameDimensionsList[0]);
                img.SelectActiveFrame(dimension, pageNum);
                img.Save(mstream, ImageFormat.Jpeg);
                var array = mstream.ToArray();
                return array;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (mstream != null)
                    mstream.Close();
            }
        }

        /// <summary>
        /// Merges the files in order into one multi-page TIFF. With one file it copies that file
        /// over outFile and ignores compressEncoder. With an empty array the loop never runs and no
        /// file is written. For files a, b and c: a is saved with MultiFrame, b and c are appended
        /// with FrameDimensionPage, and then Flush closes a three-page file.
        /// </summary>
        public void AddImageToTiff(String[] imageFiles, String outFile, EncoderValue compressEncoder)
        {
            if (imageFiles.Length == 1)
            {
                File.Copy(imageFiles[0], outFile, true);
                return;
            }

            var enc = System.Drawing.Imaging.Encoder.SaveFlag;
            var encoderParams = new EncoderParameters(2);
            encoderParams.Param[0] = new EncoderParameter(enc, (long)EncoderValue.MultiFrame);
            // The compression parameter stays at index 1 for every save, so all pages get the same
            // compression.
            encoderParams.Param[1] = new EncoderParameter(Encoder.Compression, (long)compressEncoder);

            Bitmap pages = null;
            var frame = 0;
            var info = GetCodecInfo("image/tiff");

            foreach (var file in imageFiles)
            {
                if (frame == 0)
                {
                    // This first bitmap is the target of every SaveAdd call, so it has to stay
                    // undisposed until the Flush below, which disposes it.
                    pages = (Bitmap)Image.FromFile(file);
                    pages.Save(outFile, info, encoderParams);
                }
                else
                {
                    // After the first save, SaveAdd needs FrameDimensionPage to append a page; the
                    // new parameter replaces MultiFrame at index 0.
                    encoderParams.Param[0] = new EncoderParameter(enc, (long)EncoderValue.FrameDimensionPage);
                    var bitmap = (Bitmap)Image.FromFile(file);
                    if (pages != null) pages.SaveAdd(bitmap, encoderParams);
                    bitmap.Dispose();
                }

                // The last-file check sits inside the loop, so the flush comes right after the
                // final page is appended.
                if (frame == imageFiles.Length - 1)
                {
                    encoderParams.Param[0] = new EncoderParameter(enc, (long)EncoderValue.Flush);
                    if (pages != null) pages.SaveAdd(encoderParams);
                    if (pages != null) pages.Dispose();
                }
                frame++;
            }
        }

        /// <summary>
        /// Same merge as the array overload, used with SplitTiffImage output; each element must be
        /// a string or the cast throws InvalidCastException.
        /// </summary>
        public void AddImageToTiff(ArrayList imageFiles, String outFile, EncoderValue compressEncoder)
        {
            if (imageFiles.Count == 1)
            {
                File.Copy((string)imageFiles[0], outFile, true);
                return;
            }

            var enc = System.Drawing.Imaging.Encoder.SaveFlag;
            var encoderParams = new EncoderParameters(2);
            encoderParams.Param[0] = new EncoderParameter(enc, (long)EncoderValue.MultiFrame);
            encoderParams.Param[1] = new EncoderParameter(Encoder.Compression, (long)compressEncoder);

            Bitmap pages = null;
            var frame = 0;
            var info = GetCodecInfo("image/tiff");

            foreach (string file in imageFiles)
            {
                if (frame == 0)
                {
                    pages = (Bitmap)Image.FromFile(file);
                    pages.Save(outFile, info, encoderParams);
                }
                else
                {
                    encoderParams.Param[0] = new EncoderParameter(enc, (long)EncoderValue.FrameDimensionPage);
                    var bitmap = (Bitmap)Image.FromFile(file);
                    if (pages != null) pages.SaveAdd(bitmap, encoderParams);
                    bitmap.Dispose();
                }

                if (frame == imageFiles.Count - 1)
                {
                    encoderParams.Param[0] = new EncoderParameter(enc, (long)EncoderValue.Flush);
                    if (pages != null) pages.SaveAdd(encoderParams);
                    if (pages != null) pages.Dispose();
                }
                frame++;
            }
        }

        /// <summary>
        /// Remove page from tiff file
        /// </summary>
        public void RemovePage(int pageNum, EncoderValue compressEncoder, String strFileName)
        {
            // Splits every page, then rebuilds the path of the page to drop in the same form
            // SplitTiffImage uses. For example, tiffFile C:\scan\doc.tif with tempFolder C:\tmp
            // and pageNum 2 gives C:\tmp\doc-2.tiff, which is the third page. The remaining pages
            // are then written to strFileName. If pageNum matches no page, Remove finds nothing
            // and every page is kept, so both path formats must stay in step.
            var coll = SplitTiffImage(tempFolder, compressEncoder);
            var image = string.Format("{0}\\{1}-{2}.tiff", tempFolder, FormatFileName(tiffFile), pageNum);
            coll.Remove(image);
            AddImageToTiff(coll, strFileName, compressEncoder);
        }

        /// <summary>
        /// Saves each page as outPutDirectory\name-i.tiff with the given compression and returns
        /// the paths in page order, with i starting at 0.
        /// </summary>
        public ArrayList SplitTiffImage(string outPutDirectory, EncoderValue format)
        {
            var dir = outPutDirectory + "\\" + FormatFileName(tiffFile);
            var coll = new ArrayList();
            var dimension = new FrameDimension(img.FrameDimensionsList[0]);
            Encoder enc = System.Drawing.Imaging.Encoder.Compression;
            var frame = 0;

            for (var i = 0; i < pageNumber; i++)
            {
                // frame and i advance together, so page i is the frame being saved.
                img.SelectActiveFrame(dimension, frame);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(enc, (long)format);
                var info = GetCodecInfo("image/tiff");
                var tiff = string.Format("{0}-{1}.tiff", dir, i.ToString(CultureInfo.InvariantCulture));
                img.Save(tiff, info, parameters);
                coll.Add(tiff);
                frame++;
            }
            return coll;
        }

        /// <summary>
        /// Draws image into a new bitmap with bicubic interpolation. With preserveAspectRatio it
        /// scales by the smaller ratio so the result fits inside size: 2000x1000 into 500x500 gives
        /// ratios 0.25 and 0.5, uses 0.25, and yields 500x250, truncated by the int casts. The
        /// input image is left undisposed, and the caller owns the result.
        /// </summary>
        public Image ResizeImage(Image image, System.Drawing.Size size, int dpi = 72, bool preserveAspectRatio = true)
        {
            int newWidth;
            int newHeight;
            if (preserveAspectRatio)
            {
                var originalWidth = image.Width;
                var originalHeight = image.Height;
                var percentWidth = (float)size.Width / (float)originalWidth;
                var percentHeight = (float)size.Height / (float)originalHeight;
                var percent = percentHeight < percentWidth ? percentHeight : percentWidth;
                newWidth = (int)(originalWidth * percent);
                newHeight = (int)(originalHeight * percent);
            }
            else
            {
                newWidth = size.Width;
                newHeight = size.Height;
            }
            Image newImage = new Bitmap(newWidth, newHeight);
            using (var graphicsHandle = Graphics.FromImage(newImage))
            {
                graphicsHandle.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphicsHandle.DrawImage(image, 0, 0, newWidth, newHeight);
            }
            return newImage;
        }

        #endregion Methods

        #region Private methods

        /// <summary>
        /// Finds the first installed encoder with an exact MIME match by query; it throws a plain
        /// Exception when none matches, the same as GetEncoderInfo.
        /// </summary>
        private ImageCodecInfo GetCodecInfo(string mimeType)
        {
            var codecs = ImageCodecInfo.GetImageEncoders();
            var info = from c in codecs where c.MimeType == mimeType select c;
            var imageCodecInfos = info as IList<ImageCodecInfo> ?? info.ToList();
            if (imageCodecInfos.Any()) return imageCodecInfos.First();

            throw new Exception(mimeType + " mime type not found in ImageCodecInfo");
        }

        /// <summary>
        /// Finds the positions in tiffFile but cuts strFullName, which matches only because every
        /// caller passes tiffFile. For C:\scan\doc.tif the dot is at 11 and the last backslash at
        /// 7, so Substring(8, 3) gives "doc". The path needs a dot after its last backslash; with
        /// no dot at all the negative length throws.
        /// </summary>
        private string FormatFileName(string strFullName)
        {
            var last = tiffFile.LastIndexOf(".", StringComparison.Ordinal);
            var pos = tiffFile.LastIndexOf("\\", StringComparison.Ordinal);
            var name = strFullName.Substring(pos + 1, last - pos - 1);
            return name;
        }

        /// <summary>
        /// Counts frames along the first dimension; reached only through pageNumber, which caches
        /// the result.
        /// </summary>
        private int GetPageNumber()
        {
            var dimension = new FrameDimension(img.FrameDimensionsList[0]);
            return img.GetFrameCount(dimension);
        }
        #endregion Private methods
    }
}

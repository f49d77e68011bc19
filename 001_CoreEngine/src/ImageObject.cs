/*
 * Wraps one picture source, which is a file path, a byte array, or one page of a PDF or multi-page
 * TIFF, and serves it as bytes, a decoded Image, a thumbnail, temp files and Base64. The file type
 * is detected from content and cached, and it decides which branch each getter takes. Bytes, the
 * decoded image and the thumbnail are loaded lazily under one lock. Pages are rendered into temp
 * files kept in a dictionary keyed by page index, or by -1 for a single-image copy. Edits load a
 * bitmap with GetImageForAction, change it, write it back with ReSaveTempOrOriginalImage and then
 * drop the cached state, so the next read reloads from the saved file. Dispose, also run by the
 * finalizer, deletes every tracked temp file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ImageProcessing;
using CoreEngine.Properties;
using CoreEngine.Validator;

namespace CoreEngine
{
    /// <summary>
    /// Caches are rebuilt on demand after a reset. Data, ResetData and ResetImage control which
    /// caches survive an edit.
    /// </summary>
    public class ImageObject : BaseObject, IDisposable
    {
        // ReSharper disable once InconsistentNaming
        private string _filePath;
        /// <summary>
        /// Decoded picture, loaded on first read of Image and disposed by ResetData, ResetImage and
        /// Dispose.
        /// </summary>
        private Image _image;
        /// <summary>
        /// Cached thumbnail, built on first read of ThumbnailImage at the current ThumbnailWidth
        /// and TrumbnailHeight.
        /// </summary>
        private Image _thumbnailImage;
        /// <summary>
        /// Raw bytes, filled lazily by GetData from the first source that yields them; once set,
        /// GetData returns this same array.
        /// </summary>
        private byte[] _data;
        /// <summary>
        /// Guards lazy loading and temp-file bookkeeping. C# locks are re-entrant on one thread, so
        /// CreateAndGetTempFileName can call GetData while holding it.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Temp image files: a PDF or TIFF page index maps to its rendered page, and key -1 maps to
        /// a copy of a single image made from Data.
        /// </summary>
        private Dictionary<int, string> _tempFileName;
        /// <summary>
        /// PDF thumbnail temp files per page, deleted only when thumbnail temp files are reset.
        /// </summary>
        private Dictionary<int, string> _tempThumbnailFileName;
        /// <summary>
        /// Child objects for the pages, built once by GetInnerPages and then returned as the same
        /// list.
        /// </summary>
        private List<ImageObject> _pageImgObjects;
        /// <summary>
        /// Detected type, cached by GetFileType and cleared only by ResetData.
        /// </summary>
        private FileTypeDescriptor _fileTypeDescriptor;

        /// <summary>
        /// Resolution passed to PDF page rendering for every object; a change affects only pages
        /// not rendered yet.
        /// </summary>
        static int _defaultPdfDpi = 150;
        public static int DefaultPdfDpi
        {
            get { return _defaultPdfDpi; }
            // Non-positive values and the current value are ignored, and values below 96 become
            // 96: setting 72 stores 96, setting 0 keeps 150, setting 300 stores 300.
            set
            {
                if (_defaultPdfDpi != value && value > 0)
                {
                    if (value < 96)
                    {
                        _defaultPdfDpi = 96;
                    }
                    else
                    {
                        _defaultPdfDpi = value;
                    }
                }
            }
        }

        /// <summary>
        /// Every other constructor chains here, so both temp dictionaries exist before Data is
        /// assigned.
        /// </summary>
        public ImageObject()
        {
            _tempFileName = new Dictionary<int, string>();
            _tempThumbnailFileName = new Dictionary<int, string>();
        }

        public ImageObject(byte[] imageContent)
            : this(null, imageContent)
        {
        }

        public ImageObject(string filePath)
            : this(filePath, null)
        {
        }

        /// <summary>
        /// FilePath is set before Data because the Data setter may run ResetData, which detects the
        /// type and can read the file. A null imageContent leaves the object untouched, since the
        /// setter returns early when the stored and new values are both null.
        /// </summary>
        public ImageObject(string filePath, byte[] imageContent)
            : this()
        {
            FilePath = filePath;
            Data = imageContent;
        }

        /// <summary>
        /// Deletes the temp files of an object that was never disposed.
        /// </summary>
        ~ImageObject()
        {
            Dispose();
        }

        /// <summary>
        /// Splits a PDF or multi-page TIFF into one ImageObject per page. On a failed page,
        /// insertFailImageOnException adds an empty ImageObject in its place; otherwise the
        /// exception is rethrown.
        /// </summary>
        public List<ImageObject> GetInnerPages(bool insertFailImageOnException)
        {
            // A lifted comparison with a null PageIndex counts as not equal to 0. So a plain image
            // throws when PageIndex is null or non-zero, and with PageIndex 0 it falls through and
            // returns the current list, which is null unless built earlier.
            if (!IsPdf() && (PageIndex != 0 || PageIndex == null) && !IsMultiTiff())
            {
                if (PageIndex != 0 || PageIndex == null)
                {
                    throw new Exception("Image is not a multipage");
                }
            }

            if (IsPdf())
            {
                if (_pageImgObjects == null)
                {
                    _pageImgObjects = new List<ImageObject>();
                    // PDF pages are numbered from 1 and each child keeps only the path. Rendering
                    // happens later, when the child's bytes, image or temp file is first read.
                    var pdfPageCount = PDF2ImageHelper.GetPageCount(FilePath);
                    for (var i = 1; i <= pdfPageCount; i++)
                    {
                        try
                        {
                            _pageImgObjects.Add(new ImageObject(FilePath) { PageIndex = i });
                        }
                        catch (Exception)
                        {
                            if (!insertFailImageOnException)
                            {
                                throw;
                            }
                            _pageImgObjects.Add(new ImageObject());
                        }
                    }
                }
                return _pageImgObjects;
            }

            if (IsMultiTiff() && !string.IsNullOrEmpty(FilePath))
            {
                if (_pageImgObjects == null)
                {
                    // Only the whole-file TIFF object, with no PageIndex, builds children; a page
                    // object returns its list as is, normally null.
                    if (PageIndex == null)
                    {
                        _pageImgObjects = new List<ImageObject>();

                        // TIFF pages are numbered from 0, unlike PDF pages. Each page's bytes are
                        // read right away and given to the child as its Data.
                        var tiffPageCount = TiffHelper.GetTiffPageCount(FilePath);

                        for (var ii = 0; ii < tiffPageCount; ii++)
                        {
                            try
                            {
                                var convertedArray = TiffHelper.GetTiffPageArray(FilePath, ii);
                                _pageImgObjects.Add(new ImageObject(FilePath, convertedArray) {PageIndex = ii});
                            }
                            catch (Exception)
                            {
                                if (!insertFailImageOnException)
                                {
                                    throw;
                                }
                                _pageImgObjects.Add(new ImageObject());
                            }
                        }
                    }
                }
            }
            // For a PDF, the list is returned from inside the PDF branch above.
            return _pageImgObjects;
        }

        public string Title { get; set; }

        public object Tag { get; set; }

        public string FilePath
        {
            get { return _filePath; }
            private set
            {
                _filePath = value;
            }
        }

        /// <summary>
        /// Returns a file on disk that holds this picture, creating and caching a temp file where
        /// needed. With createTempForOriginalFilePath set, a single image is copied to a temp file
        /// rather than handing out the original path, so later edits saved by
        /// ReSaveTempOrOriginalImage go to the copy. Returns an empty string when no bytes are
        /// available.
        /// </summary>
        public string CreateAndGetTempFileName(bool createTempForOriginalFilePath = false)
        {
            string result;
            lock (_sync)
            {
                // Each PDF page is rendered once at DefaultPdfDpi, and later calls reuse the file.
                if (IsPdf() && !string.IsNullOrEmpty(FilePath) && PageIndex != null)
                {
                    if (!_tempFileName.ContainsKey((int)PageIndex))
                    {
                        _tempFileName.Add((int)PageIndex, PDF2ImageHelper.GetImageTempFile(FilePath, (int)PageIndex, DefaultPdfDpi));
                    }
                    result = _tempFileName[(int)PageIndex];
                }
                else if (IsMultiTiff() && !string.IsNullOrEmpty(FilePath) && PageIndex != null)
                {
                        if (!_tempFileName.ContainsKey((int) PageIndex))
                        {
                            // GetData reads the page and records its temp file. It skips that step
                            // when bytes are already held, so the next check then writes the held
                            // bytes to a new .jpg file itself.
                            GetData(true);
                        }

                        if (!_tempFileName.ContainsKey((int)PageIndex))
                        {
                            var tempFileName = PDF2ImageHelper.GetTempImagesPath() + Guid.NewGuid().ToString("N") + ".jpg";
                            File.WriteAllBytes(tempFileName, Data);
                            _tempFileName.Add((int)PageIndex, tempFileName);
                        }

                        result = _tempFileName[(int)PageIndex];
                }
                else
                {
                    // A temp copy takes precedence over the original path. A single image with a
                    // path is returned directly unless a copy was requested; anything else is
                    // written from Data under a new GUID name in the temp images folder.
                    if (_tempFileName.ContainsKey(-1))
                    {
                        result = _tempFileName[-1];
                    }
                    else if (!string.IsNullOrEmpty(FilePath) && IsImage() && !createTempForOriginalFilePath)
                    {
                        result = FilePath;
                    }
                    else
                    {
                        if (!_tempFileName.ContainsKey(-1) && Data != null)
                        {
                            // The extension comes from the detected type, not from the path, and
                            // falls back to jpg when detection gives none.
                            var fileExtension = GetFileExtension();
                            if (string.IsNullOrEmpty(fileExtension))
                            {
                                fileExtension = "jpg";
                            }

                            var tempFileName = PDF2ImageHelper.GetTempImagesPath() + Guid.NewGuid().ToString("N") + "." + fileExtension;
                            File.WriteAllBytes(tempFileName, Data);
                            _tempFileName.Add(-1, tempFileName);
                        }
                        result = _tempFileName.ContainsKey(-1) ? _tempFileName[-1] : string.Empty;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills _data from the first source that applies, each tried only while _data is still
        /// null: a rendered PDF page, a TIFF page, the image temp copy or the original file, and
        /// finally the encoded decoded Image. thowOnException decides whether a failed TIFF or file
        /// read is rethrown or only written to the console; the PDF branch has no catch.
        /// </summary>
        public byte[] GetData(bool thowOnException)
        {
            // Renders the page if needed, using the same cache key as CreateAndGetTempFileName, so
            // both reuse one file.
            if (_data == null && IsPdf() && PageIndex != null && !string.IsNullOrEmpty(FilePath))
            {
                lock (_sync)
                {
                    if (!_tempFileName.ContainsKey((int)PageIndex))
                    {
                        _tempFileName.Add((int)PageIndex, PDF2ImageHelper.GetImageTempFile(FilePath, (int)PageIndex, DefaultPdfDpi));
                    }
                    _data = File.ReadAllBytes(_tempFileName[(int)PageIndex]);
                }
            }
            if (_data == null && IsMultiTiff() && PageIndex != null && !string.IsNullOrEmpty(FilePath))
            {
                lock (_sync)
                {
                    if (!_tempFileName.ContainsKey((int) PageIndex))
                    {
                        try
                        {
                            var tempFileName = PDF2ImageHelper.GetTempImagesPath() + Guid.NewGuid().ToString("N") + ".jpg";
                            
                            // The page bytes are kept as _data and also written to a .jpg temp
                            // file. The dictionary entry is added only after both steps succeed.
                            _data = TiffHelper.GetTiffPageArray(FilePath, PageIndex == null ? 0 : (int) PageIndex);
                            File.WriteAllBytes(tempFileName, _data);
                            _tempFileName.Add((int) PageIndex, tempFileName);

                        }
                        catch (Exception ex)
                        {
                            if (thowOnException)
                            {
                                throw;
                            }
                            Console.WriteLine(ex.Message);
                        }
                    }
                    // A page that failed to read has no temp entry, and the next source is tried.
                    if (_tempFileName.ContainsKey((int)PageIndex))
                    {
                        _data = File.ReadAllBytes(_tempFileName[(int)PageIndex]);
                    }
                }
            }
            // IsImage excludes PDFs and multi-page TIFFs, so only single pictures are read whole.
            if (_data == null && !string.IsNullOrEmpty(FilePath) && IsImage())
            {
                lock (_sync)
                {
                    try
                    {
                        // Edited content lives in the -1 copy, so it is read before the original
                        // file.
                        if (_tempFileName != null && _tempFileName.ContainsKey(-1))
                        {
                            _data = File.ReadAllBytes(_tempFileName[-1]);
                        }
                        else
                        {
                            _data = File.ReadAllBytes(FilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (thowOnException)
                        {
                            throw;
                        }
                        Console.WriteLine(ex.Message);
                        _data = null;
                    }
                }
            }
            // Last resort for objects with neither a path nor bytes. It encodes the decoded
            // picture, which itself may be the error image for unknown types.
            if (_data == null && Image != null)
            {
                _data = ImageHelper.ImageToByteArray(Image);
            }
            return _data;
        }

        /// <summary>
        /// Returns JPEG bytes. When ImageHelper.ToJpegFormat converts the picture, the converted
        /// bytes replace _data, so later Data reads return them. When it does not, the held bytes
        /// are returned unchanged, or the decoded picture is encoded if no bytes are held.
        /// </summary>
        public byte[] GetJpegData()
        {
            Image img;
            if (_data != null)
            {
                var imgCv = new ImageConverter();
                img = (Image)imgCv.ConvertFrom(_data);
            }
            else
            {
                // Makes sure a temp file exists so GetImageForAction can load a separate bitmap
                // from disk.
                if (_tempFileName == null || !_tempFileName.Any())
                {
                    CreateAndGetTempFileName();
                }
                img = GetImageForAction();
            }
            Bitmap bitmapFromImg = null;
            MemoryStream memoryStream = null;
            byte[] result = null;
            if (img != null)
            {
                var isConvert = ImageHelper.ToJpegFormat(img, out bitmapFromImg, out memoryStream, false) && bitmapFromImg != null;
                if (isConvert)
                {
                    img.Dispose();
                    img = bitmapFromImg;
                }

                // _data is assigned directly here, not through the setter, so the cached file type
                // and thumbnail are kept.
                result = _data != null && !isConvert ? _data : ImageHelper.ImageToByteArray(img);

                if (isConvert)
                {
                    _data = result;
                }
            }
            // The converted bitmap, the stream from the conversion and the working image are
            // released whether or not conversion happened.
            if (bitmapFromImg != null)
            {
                bitmapFromImg.Dispose();
            }
            if (memoryStream != null)
            {
                memoryStream.Dispose();
            }
            if (img != null)
            {
                img.Dispose();
            }
            
            return result;
        }

        /// <summary>
        /// Reading calls GetData(false), so read failures give null rather than an exception.
        /// </summary>
        public byte[] Data
        {
            get { return GetData(false); }
            set
            {
                // Compares references, so assigning the array already held, or null while nothing
                // is held, does nothing and runs no reset.
                if (_data == value)
                {
                    return;
                }
                lock (_sync)
                {
                    // Clears the decoded image, file type and thumbnail so they are rebuilt from
                    // the new bytes.
                    ResetData();
                    _data = value;
                }
            }
        }

        public int? PageIndex { get; set; }

        /// <summary>
        /// Without a path, the name is Data followed by the detected extension, for example
        /// Data.png. With neither a path nor content, the result is empty.
        /// </summary>
        public string GetFileName()
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                return Path.GetFileName(FilePath);
            }
            if (_data != null || _image != null)
            {
                return "Data." + GetFileExtension();
            }
            return string.Empty;
        }

        /// <summary>
        /// For scan.pdf with PageIndex 3, this gives scan_3 followed by a dot and the detected
        /// extension, or scan_3.jpg when originalExtension is false. With no PageIndex the _ suffix
        /// is left out.
        /// </summary>
        public string GetFileNameWithPageIndex(bool originalExtension = true)
        {
            return GetFileWithOutExtension() + (PageIndex == null ? "" : ("_" + PageIndex)) + "." + (originalExtension ? GetFileExtension() : "jpg");
        }

        public string GetFileWithOutExtension()
        {
            if (!string.IsNullOrEmpty(FilePath))
            {
                return Path.GetFileNameWithoutExtension(FilePath);
            }
            if (_data != null || _image != null)
            {
                return "Data";
            }
            return string.Empty;
        }

        /// <summary>
        /// Detection is tried on the bytes, then on the encoded decoded picture, then on the file.
        /// The first source present is the only one used, and Unknown is stored when it gives no
        /// descriptor.
        /// </summary>
        public FileTypeDescriptor GetFileType()
        {
            if (_fileTypeDescriptor == null)
            {
                if (_data != null)
                {
                    using (var memoryStream = new MemoryStream(_data))
                    {
                        _fileTypeDescriptor = MimeValidator.GetFileTypeBy(memoryStream);
                    }
                }
                else if (_image != null)
                {
                    // The descriptor is null here, so reading Image returns _image and does not
                    // start a new load.
                    using (var memoryStream = new MemoryStream(ImageHelper.ImageToByteArray(Image)))
                    {
                        _fileTypeDescriptor = MimeValidator.GetFileTypeBy(memoryStream);
                    }
                }
                else if (!string.IsNullOrEmpty(FilePath))
                {
                    // The file is opened for shared reading, so other readers can keep it open.
                    using (var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        _fileTypeDescriptor = MimeValidator.GetFileTypeBy(stream);
                    }
                }

                if (_fileTypeDescriptor == null)
                {
                    _fileTypeDescriptor = new FileTypeDescriptor { FileType = FileType.Unknown };
                }
            }

            return _fileTypeDescriptor;
        }

        public string GetFileExtension()
        {
            return GetFileType().Extension;
        }

        /// <summary>
        /// A TIFF counts as a single image only when IsMultiTiff is false.
        /// </summary>
        public bool IsImage()
        {
            if (GetFileType().FileType == FileType.Image)
            {
                return true;
            }
            return GetFileType().FileType == FileType.Tiff && !IsMultiTiff();
        }

        public bool IsPdf()
        {
            return GetFileType().FileType == FileType.Pdf;
        }

        private bool? _isMultiTiff;
        /// <summary>
        /// The result is computed once and never reset, even by ResetData. A page object is always
        /// multi-page, and a TIFF known only by its bytes is not.
        /// </summary>
        public bool IsMultiTiff()
        {
            if (_isMultiTiff == null && GetFileType().FileType == FileType.Tiff)
            {
                if (PageIndex != null)
                {
                    _isMultiTiff = true;
                }
                else if (!string.IsNullOrEmpty(_filePath) && File.Exists(_filePath))
                {
                    // The flag is true for any page count of 1 or more.
                    _isMultiTiff = TiffHelper.GetTiffPageCount(_filePath) >= 1;
                }
                else if (_image != null)
                {
                    _isMultiTiff = TiffHelper.GetTiffPageCount(_image) >= 1;
                }
                else
                {
                    _isMultiTiff = false;
                }
            }
            return _isMultiTiff != null && ((bool)_isMultiTiff);
        }

        /// <summary>
        /// Decodes the picture on first read under the lock. Unknown and archive types get the
        /// large error image; bytes are decoded unless the type is PDF; then a single image file is
        /// loaded; a PDF or TIFF page is rendered to its temp file and loaded. A whole PDF or TIFF
        /// with no PageIndex matches no branch and stays null.
        /// </summary>
        public Image Image
        {
            get
            {
                if (_image == null)
                {
                    lock (_sync)
                    {
                        try
                        {
                            if (GetFileType().FileType == FileType.Unknown || GetFileType().FileType == FileType.Archive)
                            {
                                _image = Resources.BigErrorImage;
                            }
                            else if (_data != null && !IsPdf())
                            {
                                // Bytes come before the file path, so content set through Data or
                                // left by an edit wins over the file on disk.
                                _image = ImageHelper.LoadBitmap(_data);
                            }
                            else if (!string.IsNullOrEmpty(FilePath) && IsImage())
                            {
                                _image = ImageHelper.LoadBitmap(FilePath);
                            }
                            else if (!string.IsNullOrEmpty(FilePath) && IsPdf() && PageIndex != null)
                            {
                                if (!_tempFileName.ContainsKey((int)PageIndex))
                                {
                                    _tempFileName.Add((int)PageIndex, PDF2ImageHelper.GetImageTempFile(FilePath, (int)PageIndex, DefaultPdfDpi));
                                }
                                // Shares the page cache with GetData and CreateAndGetTempFileName,
                                // so a page is rendered only once.
                                _image = ImageHelper.LoadBitmap(_tempFileName[(int)PageIndex]);
                            }
                            else if (!string.IsNullOrEmpty(FilePath) && IsMultiTiff() && PageIndex != null)
                            {
                                if (!_tempFileName.ContainsKey((int)PageIndex))
                                {
                                    var tempFileName = PDF2ImageHelper.GetTempImagesPath() + Guid.NewGuid().ToString("N") + ".jpg";

                                    // The TIFF page is written as a .jpg temp file, and the entry
                                    // is added only after the write succeeds.
                                    using (var tiffHelper = new TiffHelper(FilePath))
                                    {
                                        var imageArray = tiffHelper.GetImageArray((int)PageIndex);
                                        File.WriteAllBytes(tempFileName, imageArray);
                                    }
                                    _tempFileName.Add((int)PageIndex, tempFileName);
                                }
                                // ReSharper disable once PossibleInvalidOperationException
                                _image = ImageHelper.LoadBitmap(_tempFileName[(int) PageIndex]);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are logged and the getter returns null; any partly loaded
                            // picture is released.
                            LoggerHelper.WriteException(ex);
                            if (_image != null)
                            {
                                _image.Dispose();
                                _image = null;
                            }
                        }
                    }
                }
                return _image;
            }
        }

        /// <summary>
        /// Returns the source size when it is strictly smaller than the box on both sides.
        /// Otherwise it scales so the longer source side matches the longer box side. Example:
        /// 2000x1000 into 200x150 gives k = 200 / 2000 = 0.1, so 200x100. An empty source returns
        /// Size.Empty.
        /// </summary>
        Size GetThumbnailSize(Size imageDimension, Size newDimension)
        {
            if (imageDimension == Size.Empty)
            {
                return Size.Empty;
            }

            if (imageDimension.Height < newDimension.Height && imageDimension.Width < newDimension.Width)
            {
                return imageDimension;
            }

            var imageMaxValue = imageDimension.Height > imageDimension.Width
                                    ? imageDimension.Height
                                    : imageDimension.Width;
            var thumbnailMaxValue = newDimension.Height > newDimension.Width
                                        ? newDimension.Height
                                        : newDimension.Width;
            // With both box sides at 0, k is 0 and the size is 0x0, so the thumbnail size must be
            // set before the first ThumbnailImage read.
            var k = ((double)thumbnailMaxValue / (double)imageMaxValue);
            return new Size((int)(k * imageDimension.Width), (int)(k * imageDimension.Height));
        }

        /// <summary>
        /// Builds _thumbnailImage. It first tries to thumbnail a file on disk through
        /// ThumbnailCreator, then uses type-specific fallbacks, and falls back to the small error
        /// image if anything throws.
        /// </summary>
        private void GetThumbnailImage()
        {
            var thumbnailWidth = ThumbnailWidth;
            var trumbnailHeight = TrumbnailHeight;
            try
            {
                // For a plain image file this is the original path; for pages and byte-only
                // content it is a temp file.
                var tempJpegFile = CreateAndGetTempFileName();
                if (!string.IsNullOrEmpty(tempJpegFile))
                {
                    var imageDimension = ImageHelper.GetImageDimension(tempJpegFile);
                    var newDimension = GetThumbnailSize(imageDimension,
                                                         new Size(thumbnailWidth, trumbnailHeight));
                    try
                    {
                        using (var thumbnailCreator = new ThumbnailCreator())
                        {
                            thumbnailCreator.DesiredSize = newDimension;
                            thumbnailCreator.GetThumbNail(tempJpegFile);
                            // CanDisposeImage is cleared before the using block disposes the
                            // creator, and ThumbNail is kept as the cached thumbnail.
                            thumbnailCreator.CanDisposeImage = false;
                            _thumbnailImage = thumbnailCreator.ThumbNail;
                        }
                        // Any failure in the creator path is swallowed, so the fallbacks below run
                        // instead.
                        return;
                    }
                    // ReSharper disable once EmptyGeneralCatchClause
                    catch { }
                }

                if (_data == null && IsPdf() && !string.IsNullOrEmpty(FilePath))
                {
                    // A whole PDF, with no PageIndex, shows its first page. The file is rendered
                    // once per page at the size current then, and later size changes reuse it
                    // until ResetThumbnail deletes it.
                    var pageIndex = PageIndex ?? 1;
                    if (!_tempThumbnailFileName.ContainsKey(pageIndex))
                    {
                        _tempThumbnailFileName.Add(pageIndex, 
                            PDF2ImageHelper.GetThumbnailTempFile(FilePath, thumbnailWidth, trumbnailHeight, 100, pageIndex));
                    }
                    _thumbnailImage = Image.FromFile(_tempThumbnailFileName[pageIndex]);
                }
                else if (_data == null && IsMultiTiff() && !string.IsNullOrEmpty(FilePath))
                {
                    // Multi-page TIFF thumbnails are made by TiffHelper straight from the page,
                    // without a temp file.
                    using (var tiffHelper = new TiffHelper(FilePath))
                    {
                        _thumbnailImage = tiffHelper.GetThumbnail((int) PageIndex, new Size {Width = thumbnailWidth, Height = trumbnailHeight}, 100);
                    }
                }
                else
                {
                    Image imgForThumbnail = null;
                    // Types other than images, PDFs and TIFFs get the small error image instead of
                    // being decoded.
                    if (!IsImage() && !IsPdf() && !IsMultiTiff())
                    {
                        imgForThumbnail = Resources.SmallErrorImage;
                    }
                    else
                    {
                        imgForThumbnail = GetImageForAction();
                    }
                    if (imgForThumbnail != null)
                    {
                        var newDimension = GetThumbnailSize(new Size(imgForThumbnail.Width, imgForThumbnail.Height), new Size(thumbnailWidth, trumbnailHeight));
                
                        // The callback returning false lets GDI+ finish without aborting.
                        _thumbnailImage = imgForThumbnail.GetThumbnailImage(newDimension.Width, newDimension.Height, () => false, IntPtr.Zero);
                        // A picture loaded for this thumbnail is released; the cached Image stays.
                        if (imgForThumbnail != _image)
                            imgForThumbnail.Dispose();
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure leaves the small error image in place, so the getter never returns
                // null after a failed build.
                LoggerHelper.WriteException(ex);
                _thumbnailImage = Resources.SmallErrorImage;
            }
        }

        /// <summary>
        /// Thumbnail box sizes read on the next build; ChangeThumbnailSize sets them and rebuilds.
        /// </summary>
        public int ThumbnailWidth { get; set; }

        public int TrumbnailHeight { get; set; }

        /// <summary>
        /// Builds the thumbnail on first read and caches it until a reset or size change.
        /// </summary>
        public Image ThumbnailImage
        {
            get
            {
                if (_thumbnailImage == null)
                {
                    GetThumbnailImage();
                }
                return _thumbnailImage;
            }
            // Replaces the cached thumbnail without disposing the previous one.
            set
            {
                _thumbnailImage = value;
            }
        }

        /// <summary>
        /// Falls back to a lookup by file name, which for byte-only content is Data plus the
        /// detected extension.
        /// </summary>
        public string GetMimeTypeByFileType()
        {
            var result = GetFileType().MimeType;
            if (string.IsNullOrEmpty(result))
            {
                result = MimeValidator.GetMimeByFileName(GetFileName());
            }
            return result;
        }

        /// <summary>
        /// Writes an edited picture back where later reads will find it: the -1 temp copy, else the
        /// original single-image file, else the page's temp file for a PDF or TIFF page. After a
        /// file save, the decoded image is dropped while temp files and the thumbnail stay, and
        /// Data is cleared.
        /// </summary>
        public void ReSaveTempOrOriginalImage(Image changedImage)
        {
            if (IsImage() && _tempFileName.ContainsKey(-1))
            {
                ImageHelper.SaveImage(changedImage, _tempFileName[-1], GetMimeTypeByFileType());
                // The decoded image is disposed first so that Image is reloaded from the saved
                // file.
                ResetImage(false, false);
                // This runs ResetData only when bytes were held; with _data already null the
                // setter returns early, and the file type and thumbnail stay cached.
                Data = null;
            }
            else if (IsImage())
            {
                ImageHelper.SaveImage(changedImage, FilePath, GetMimeTypeByFileType());
                ResetImage(false, false);
                Data = null;
            }
            else if (IsPdf() && PageIndex != null && _tempFileName.ContainsKey((int)PageIndex))
            {
                // PDF pages are saved with an empty MIME type, so the helper picks the format.
                ImageHelper.SaveImage(changedImage, _tempFileName[(int)PageIndex], "");
                ResetImage(false, false);
                Data = null;
            }
            else if (IsMultiTiff() && PageIndex != null && _tempFileName.ContainsKey((int)PageIndex))
            {
                ImageHelper.SaveImage(changedImage, _tempFileName[(int)PageIndex], GetMimeTypeByFileType());
                ResetImage(false, false);
                Data = null;
            }
            else if(Data != null)
            {
                // Byte-only content: the edit is encoded straight into _data, not through the
                // setter, so the file type and thumbnail are kept.
                ResetImage(false, false);
                _data = ImageHelper.ImageToByteArray(changedImage);
            }
        }

        /// <summary>
        /// Returns a picture for an edit. It is a new bitmap loaded from the page temp file, the -1
        /// copy or the original image file, in that order. Only when none of these applies is the
        /// cached Image itself returned, so disposing the result can also dispose _image.
        /// </summary>
        public Image GetImageForAction()
        {
            Func<string, Image> getTempImage =
                filePath =>
                {
                    // Read from the file's bytes, so the file stays free for the edit to be saved.
                    var img = ImageHelper.LoadBitmap(filePath);
                    return img;
                };

            Image returnImage = null;

            // With a PageIndex, the page's temp file must already exist, since the dictionary is
            // indexed without a check.
            if (_tempFileName != null && _tempFileName.Any())
            {
                if (PageIndex != null)
                {
                    returnImage = getTempImage(_tempFileName[(int)PageIndex]);
                }
                else if (_tempFileName.ContainsKey(-1))
                {
                    returnImage = getTempImage(_tempFileName[-1]);
                }
            }
            if (returnImage == null && !string.IsNullOrEmpty(FilePath) && IsImage())
            {
                returnImage = getTempImage(FilePath);
            }
            // Content with no file source falls back to the shared decoded picture.
            if (returnImage == null)
            {
                returnImage = Image;
            }
            return returnImage;
        }

        /// <summary>
        /// Rotates 90 degrees clockwise and saves the result; failures are logged and not rethrown,
        /// so the picture may be left unchanged.
        /// </summary>
        public void RotateRight()
        {
            try
            {
                var img = GetImageForAction();

                if (img == null)
                {
                    return;
                }

                // RotateFlip changes the bitmap in place, and that bitmap is then saved.
                img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                ReSaveTempOrOriginalImage(img);
                img.Dispose();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Rotates 90 degrees counterclockwise and saves; failures are only logged.
        /// </summary>
        public void RotateLeft()
        {
            try
            {
                var img = GetImageForAction();
                if (img == null)
                {
                    return;
                }

                // Rotate270FlipNone is a clockwise turn of 270 degrees, which equals a quarter
                // turn to the left.
                img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                ReSaveTempOrOriginalImage(img);
                img.Dispose();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Turns the picture upside down and saves; failures are only logged.
        /// </summary>
        public void Rotate180()
        {
            try
            {
                var img = GetImageForAction();
                if (img == null)
                {
                    return;
                }

                img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                ReSaveTempOrOriginalImage(img);
                img.Dispose();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Prefers reading size and resolution from a file on disk, so nothing needs to be decoded.
        /// It decodes through Image only when a picture is already cached or no file applies, and
        /// returns an empty description when nothing decodes.
        /// </summary>
        public ImageDescription GetImageDescription()
        {
            // A picture already decoded in memory is described directly and may hold edits not yet
            // saved.
            if (_image == null)
            {
                if (_tempFileName != null && _tempFileName.Any())
                {
                    if (PageIndex != null)
                    {
                        return ImageHelper.GetImageDescription(_tempFileName[(int)PageIndex]);
                    }
                    else if (_tempFileName.ContainsKey(-1))
                    {
                        return ImageHelper.GetImageDescription(_tempFileName[-1]);
                    }
                }
                
                if (!string.IsNullOrEmpty(FilePath) && IsImage())
                {
                    return ImageHelper.GetImageDescription(FilePath);
                }
            }
            if (Image == null)
            {
                return new ImageDescription();
            }
            return ImageHelper.GetImageDescription(Image);
        }

        /// <summary>
        /// Only single images are resized; other content is returned as its full bytes in Base64,
        /// with both sizes untouched.
        /// </summary>
        public string ResizeImageToBase64String(ref int imageWidht, ref int imageHeight)
        {
            if (!IsImage())
            {
                return ToBase64String();
            }
            return ImageActionsHelper.ResizeImageToBase64String(Data, ref imageWidht, ref imageHeight);
        }

        /// <summary>
        /// Returns an empty string when no bytes can be obtained.
        /// </summary>
        public string ToBase64String()
        {
            if(Data != null)
            {
                return Convert.ToBase64String(Data, 0, Data.Length);
            }
            return string.Empty;
        }

        /// <summary>
        /// The resized bytes go through the Data setter, so the decoded image, file type and
        /// thumbnail are rebuilt from them. maxResolution is passed to the helper as given, 0 by
        /// default.
        /// </summary>
        public void ResizeCurrentImage(ref int imageWidht, ref int imageHeight, int maxResolution = 0)
        {
            if (Data == null)
            {
                return;
            }
            Data = ImageActionsHelper.ResizeImage(Data, ref imageWidht, ref imageHeight, maxResolution);
        }

        /// <summary>
        /// Only single images that have bytes are cropped; anything else returns unchanged.
        /// </summary>
        public void CropCurrentImage(Rectangle cropRec)
        {
            if (Data == null || !IsImage())
            {
                return;
            }
            Data = ImageActionsHelper.CropImage(Data, cropRec);
        }

        /// <summary>
        /// Example: a picture at 150 dpi with minDpi 200 throws, or returns false when
        /// throwOnException is false; at 200 dpi it passes.
        /// </summary>
        public bool ValidateImage(int minDpi, bool throwOnException = true)
        {
            if (GetImageDescription().Dpi < minDpi)
            {
                if (throwOnException)
                {
                    throw new Exception("Сервис обрабатывает изображения с качеством не менее " +
                                        minDpi + "dpi");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only single images are prepared. A blank picture is released and then reported by
        /// throwing an Exception with the message IsBlank.
        /// </summary>
        public void PrepareToRecognotion(bool validIsBlankImage = true, bool convertToGrayScale = true, bool doBinarization = true)
        {
            if (!IsImage())
            {
                return;
            }
            var img = GetImageForAction();

            // The blank check runs before any conversion, so a blank picture is never saved.
            if (validIsBlankImage)
            {
                var imgCor = new ImageCorrection(new ProcessingSettings(), (Bitmap)img);
                var isBlank = imgCor.IsBlankImage();

                if (isBlank)
                {
                    img.Dispose();
                    throw new Exception("IsBlank");
                }
            }

            // Gray-scale and binarization run only on 24-bit RGB pictures; other formats are left
            // as they are and are not saved.
            if (img.PixelFormat == PixelFormat.Format24bppRgb)
            {
                if (convertToGrayScale || doBinarization)
                {
                    var imgCorrection = new ImageCorrection(new ProcessingSettings
                    {
                        ColorWhiteMin = 128,
                        ColorWhiteMax = 255
                    }, (Bitmap)img);
                    if (convertToGrayScale)
                    {
                        imgCorrection.ToGrayScale();
                    }
                    if (doBinarization)
                    {
                        imgCorrection.DoBinarization();
                    }

                    // Saving goes through ReSaveTempOrOriginalImage, so a single image without a
                    // temp copy has its original file overwritten.
                    ReSaveTempOrOriginalImage(img);
                }
            }
            img.Dispose();
        }

        /// <summary>
        /// Returns Title when one is set, otherwise the file name or an empty string.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Title))
            {
                return Title;
            }
            return GetFileName();
        }

        /// <summary>
        /// Deletes the tracked temp files and clears their dictionaries, so later reads render or
        /// copy again. Files that cannot be deleted are skipped silently, and the two flags act
        /// independently.
        /// </summary>
        void DeleteTempFilesImplement(bool deleteTempFiles = true, bool deleteThumbnailTempFiles = true)
        {
            if (deleteTempFiles && _tempFileName != null && _tempFileName.Count > 0)
            {
                lock (_sync)
                {
                    foreach (var tempFile in _tempFileName.Values)
                    {
                        try
                        {
                            File.Delete(tempFile);
                        }
                        catch
                        {
                        }
                    }
                    // The entries are cleared even for files that failed to delete, and those
                    // files are no longer tracked.
                    _tempFileName.Clear();
                }
            }
            if(deleteThumbnailTempFiles && _tempThumbnailFileName != null && _tempThumbnailFileName.Count > 0)
            {
                lock (_sync)
                {
                    foreach (var tempFile in _tempThumbnailFileName.Values)
                    {
                        try
                        {
                            File.Delete(tempFile);
                        }
                        catch
                        {
                        }

                    }
                    _tempThumbnailFileName.Clear();
                }
            }
        }

        /// <summary>
        /// Drops the bytes, decoded image and cached file type, and, by default, the thumbnail.
        /// Temp files are kept.
        /// </summary>
        public void ResetData(bool resetThumbnailData = true)
        {
            // An object with no path and no decoded image whose type is a single image returns
            // here with nothing cleared.
            if (_image == null && string.IsNullOrEmpty(FilePath) && IsImage())
            {
                return;
            }
            _data = null;
            if (_image != null)
                _image.Dispose();
            _image = null;
            _fileTypeDescriptor = null;
            if (resetThumbnailData)
            {
                // Released, so a thumbnail loaded from a temp file leaves that file free.
                if (_thumbnailImage != null)
                    _thumbnailImage.Dispose();
                _thumbnailImage = null;
            }
        }

        /// <summary>
        /// Disposes the decoded image and, by default, deletes the page and copy temp files and the
        /// thumbnail with its temp files. The bytes are kept. Deleting the -1 copy discards edits
        /// saved there, and later reads fall back to the original file.
        /// </summary>
        public void ResetImage(bool resetThumbnail = true, bool deleteTempFiles = true)
        {
            if (_image != null)
            {
                lock (_sync)
                {
                    _image.Dispose();
                    _image = null;
                }
            }

            // Thumbnail temp files are left to ResetThumbnail, which receives the same flag.
            if (deleteTempFiles)
            {
                DeleteTempFilesImplement(true, false);
            }

            if (resetThumbnail)
            {
                ResetThumbnail(deleteTempFiles);
            }
        }

        /// <summary>
        /// If a thumbnail already exists, it is rebuilt right away at the new size; otherwise the
        /// size is used at the next lazy build.
        /// </summary>
        public void ChangeThumbnailSize(int width, int height)
        {
            ThumbnailWidth = width;
            TrumbnailHeight = height;

            // Reading ThumbnailImage right after clearing the field triggers the rebuild.
            if (_thumbnailImage != null)
            {
                lock (_sync)
                {
                    _thumbnailImage.Dispose();
                    _thumbnailImage = null;
                }
                // ReSharper disable once UnusedVariable
                // ReSharper disable once RedundantAssignment
                var forUpdate = ThumbnailImage;
            }
        }

        /// <summary>
        /// Disposes the cached thumbnail and, by default, deletes the PDF thumbnail temp files, so
        /// the next build renders them again.
        /// </summary>
        public void ResetThumbnail(bool deleteTempFiles = true)
        {
            if (_thumbnailImage != null)
            {
                lock (_sync)
                {
                    _thumbnailImage.Dispose(); 
                    _thumbnailImage = null;
                }

            }
            if (deleteTempFiles)
            {
                DeleteTempFilesImplement(false);
            }
        }

        /// <summary>
        /// Works on a temp copy, since a copy is requested, and saves the gray result back into it.
        /// For a single image file, the original stays unchanged.
        /// </summary>
        public void ToGrayScale()
        {
            // An empty name means there is no content to convert, so the method does nothing.
            var tempFileName = CreateAndGetTempFileName(true);
            if (string.IsNullOrEmpty(tempFileName))
            {
                return;
            }

            Bitmap img = null;
            try
            {
                // The bitmap keeps the file's bytes while it is processed and saved.
                img = ImageHelper.LoadBitmap(tempFileName) as Bitmap;

                var processor = new Processor();
                processor.ToGrayBitmap(img);
                ReSaveTempOrOriginalImage(img);

            }
// ReSharper disable once RedundantCatchClause
            catch (Exception ex)
            {
                // Errors are logged and then passed to the caller; the bitmap is still released in
                // finally.
                LoggerHelper.WriteException(ex);
                throw;
            }
            finally
            {
                if (img != null)
                {
                    img.Dispose();
                }
            }
        }

        /// <summary>
        /// Converts to gray, then applies Binarization with 135 and 255 as arguments, and saves
        /// into the temp copy the same way ToGrayScale does.
        /// </summary>
        public void DoBinarization()
        {
            var tempFileName = CreateAndGetTempFileName(true);
            if (string.IsNullOrEmpty(tempFileName))
            {
                return;
            }

            Bitmap img = null;
            try
            {
                // The bitmap keeps the file's bytes while it is processed and saved.
                img = ImageHelper.LoadBitmap(tempFileName) as Bitmap;

                var processor = new Processor();
                processor.ToGrayBitmap(img);
                processor.Binarization(img, 135, 255);
                ReSaveTempOrOriginalImage(img);
            }
            // ReSharper disable once RedundantCatchClause
            catch (Exception ex)
            {
                LoggerHelper.WriteException(ex);
                throw;
            }
            finally
            {
                if (img != null)
                {
                    img.Dispose();
                }
            }
        }

        /// <summary>
        /// Splits the picture into left and right halves, saved as JPEG files in the temp images
        /// folder, and returns their paths. Returns an empty list when no temp file can be made.
        /// </summary>
        public List<string> SeparateImage()
        {
            var result = new List<string>();

            var tempFileName = CreateAndGetTempFileName(true);
            if (string.IsNullOrEmpty(tempFileName))
            {
                return result;
            }

            Bitmap img = null;
            try
            {
                // The bitmap keeps the file's bytes while it is processed and saved.
                img = ImageHelper.LoadBitmap(tempFileName) as Bitmap;
                // The output names are fixed per file name, so a second call overwrites the
                // earlier halves. These files are not tracked, so ResetImage and Dispose do not
                // delete them.
                var pagesDir = PDF2ImageHelper.GetTempImagesPath();
                var fileName = GetFileWithOutExtension();
                var outputFile1 = Path.Combine(pagesDir, fileName + "_1.jpeg");
                var outputFile2 = Path.Combine(pagesDir, fileName + "_2.jpeg");

                // For a width of 1000, the halves cover columns 0 to 499 and 500 to 999.
                using (var bmp = ImageActionsHelper.GetBitmapFromRect(img, new Rectangle(0, 0,
                                                                                         img.Width / 2, img.Height)))
                {
                    bmp.Save(outputFile1, ImageFormat.Jpeg);
                }
                using (var bmp = ImageActionsHelper.GetBitmapFromRect(img, new Rectangle(img.Width / 2, 0,
                                                                                         img.Width / 2,
                                                                                         img.Height)))
                {
                    bmp.Save(outputFile2, ImageFormat.Jpeg);
                }
                result.Add(outputFile1);
                result.Add(outputFile2);
            }
            // ReSharper disable once RedundantCatchClause
            catch (Exception ex)
            {
                LoggerHelper.WriteException(ex);
                throw;
            }
            finally
            {
                if (img != null)
                {
                    img.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// ResetImage deletes all tracked temp files and the thumbnail; clearing Data then drops
        /// the held bytes and resets the remaining cached state.
        /// </summary>
        public void Dispose()
        {
            ResetImage();
            Data = null;
        }
    }
}

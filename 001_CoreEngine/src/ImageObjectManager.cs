/*
 * Keeps an ordered collection of image pages and mirrors it into the thumbnail and preview
 * controls. Files, whole folders and scanner output are loaded through AddImages; PDF and TIFF
 * files are split into their pages, and a placeholder thumbnail is shown while they load. The
 * collection is changed on the calling thread, which can be a worker thread. Control updates go
 * through the owner control's BeginInvoke when a handle is available and are run inline otherwise.
 * When IsActivated is false, loading stops at a fixed collection size and saving or booklet export
 * keeps only the first few images, then reports this with an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

using System.Windows.Forms;

using ImageProcessing;

using PDF2Image;

using CoreEngine.ImageControls;
using CoreEngine.Properties;
using CoreEngine.Scan;
using CoreEngine.Validator;

using TwainDotNet;
using TwainDotNet.WinForms;

namespace CoreEngine
{
    public class ImageObjectManager
    {
        /// <summary>
        /// The Description attributes hold the display labels. Explicit values make Pdf 3 and
        /// MultipageTiff 4, so the order of the numbers differs from the order of declaration.
        /// SaveImages writes nothing for Unknown or Bytes.
        /// </summary>
        public enum ImageTypeSettings
        {
            [System.ComponentModel.Description("Не определен")]
            Unknown,
            [System.ComponentModel.Description(".jpeg")]
            Jpeg,
            [System.ComponentModel.Description(".tiff")]
            Tiff,
            [System.ComponentModel.Description("Многостраничный .tiff")]
            MultipageTiff = 4,
            [System.ComponentModel.Description(".pdf")]
            Pdf = 3,
            [System.ComponentModel.Description("Многостраничный Pdf")]
            MultipagePdf = 5,
            [System.ComponentModel.Description("Массив байт")]
            Bytes = 6
        }

        /// <summary>
        /// The owner handle and _ownerControl are kept in step by the OwnerPtr and OwnerControl
        /// setters, so either one can be used to find the control that UI work is marshalled to.
        /// </summary>
        private IntPtr? _ownerPtr;

        private Control _ownerControl;

        private IMiniPreViewControl _miniPreViewCtrl;

        private IPreViewControl _preViewCtrl;

        /// <summary>
        /// Upper bound on images written per save or booklet call while IsActivated is false.
        /// </summary>
        internal const int DemoLicenseCountSaveImages = 3;

        /// <summary>
        /// Collection size at which loading stops while IsActivated is false.
        /// </summary>
        private const int DemoLicenseCountViewImages = 20;

        private ControlsManager _controlsManager;

        /// <summary>
        /// The same instance is handed to every attached ControlsManager, so the controls and this
        /// manager share one list and one Current item.
        /// </summary>
        public ImageObjectCollection ImageCollection = new ImageObjectCollection();

        /// <summary>
        /// Прокручивать при добавлении новых изображений
        /// </summary>
        public bool? ScrollOnAddedItem = null;

        public ImageObjectManager()
        {
        }

        /// <summary>
        /// A null manager leaves the instance in the same state as the parameterless constructor.
        /// </summary>
        public ImageObjectManager(ControlsManager controlsMan)
        {
            if (controlsMan == null)
                return;

            SetControlManager(controlsMan);
        }

        /// <summary>
        /// Defaults to false, which turns on both demo limits in this class.
        /// </summary>
        public bool IsActivated { get; set; }

        /// <summary>
        /// Deletion failures are swallowed so the prepare step still runs even if temp files are
        /// locked.
        /// </summary>
        public static void ClearTempDirs()
        {
            if (Directory.Exists(PDF2ImageHelper.GetTempImagesPath()))
            {
                try
                {
                    Directory.Delete(PDF2ImageHelper.GetTempImagesPath(), true);
                }
                catch { }
            }
            SaveHelperImageToTemp.PrepareTmpImagesDirectory(true);
        }

        #region свойства

        public IMiniPreViewControl MiniPreViewCtrl
        {
            get { return _miniPreViewCtrl; }
            // Assigning the same instance does nothing. The first control assigned creates the
            // ControlsManager; later ones replace the control inside the existing manager. In both
            // cases the control is linked back to this manager and the shared collection is handed
            // over.
            set
            {
                if (_miniPreViewCtrl == value)
                    return;
                _miniPreViewCtrl = value;
                if (_controlsManager == null)
                    _controlsManager = new ControlsManager(value);
                else
                    _controlsManager.MiniPreViewCtrl = value;

                _miniPreViewCtrl.ImageManager = this;
                _controlsManager.ImageCollection = ImageCollection;
            }
        }

        public IPreViewControl PreViewCtrl
        {
            get { return _preViewCtrl; }
            // Mirrors the MiniPreViewCtrl setter for the full-size preview control.
            set
            {
                if (_preViewCtrl == value)
                    return;
                _preViewCtrl = value;
                if (_controlsManager == null)
                    _controlsManager = new ControlsManager(value);
                else
                    _controlsManager.PreViewCtrl = value;

                _preViewCtrl.ImageManager = this;
                _controlsManager.ImageCollection = ImageCollection;
            }
        }

        public IntPtr? OwnerPtr
        {
            get { return _ownerPtr; }
            // Control.FromHandle returns null for a handle that is not a WinForms control, so
            // OwnerControl can be null even when OwnerPtr has a value.
            set
            {
                _ownerPtr = value;
                _ownerControl = value != null ? Control.FromHandle(value.Value) : null;
            }
        }

        public Control OwnerControl
        {
            get { return _ownerControl; }
            // Reading Handle makes WinForms create the handle if the control does not have one
            // yet.
            set
            {
                _ownerControl = value;
                _ownerPtr = value == null ? null : (IntPtr?)value.Handle;
            }
        }
        #endregion


        /// <summary>
        /// подключает менеджер контролов
        /// </summary>
        /// <param name="controlManager"></param>
        public void SetControlManager(ControlsManager controlManager)
        {
            // Controls already held by the new manager replace the ones held here and are wired
            // back to this instance. If the new manager lacks a control, the previously assigned
            // one stays.
            _controlsManager = controlManager;
            _controlsManager.ImageCollection = ImageCollection;

            if (_controlsManager.MiniPreViewCtrl != null)
            {
                _miniPreViewCtrl = _controlsManager.MiniPreViewCtrl;
                _miniPreViewCtrl.ImageManager = this;
            }
            if (_controlsManager.PreViewCtrl != null)
            {
                _preViewCtrl = _controlsManager.PreViewCtrl;
                _preViewCtrl.ImageManager = this;
            }
        }

        public void AddFolder(string folderName)
        {
            // A missing folder is ignored without error.
            var di = new DirectoryInfo(folderName);
            if (!di.Exists)
                return;

            // Only the top level of the folder is read. Every file is passed on, and AddImages
            // skips those whose type is not an image, TIFF or PDF.
            var fileNames = di.GetFiles("*.*").Select(fi => fi.FullName).ToArray();
            AddImages(fileNames, true);
        }

        /// <summary>
        /// Raised once for each added page from inside the marshalled UI action.
        /// </summary>
        public event Action<ImageObject> OnImageAddEvent;
        /// <summary>
        /// Raised once after the batch, on the UI thread when marshalling applies.
        /// </summary>
        public event Action OnImagesAddedEvent;
        /// <summary>
        /// Raised synchronously on the caller's thread before any file is read.
        /// </summary>
        public event Action OnImagesBeforAddedEvent;
        private bool _addFromScanner;

        public void AddImages(string[] fileNames, bool backgroundAdd)
        {
            // An index of -1 means every file is appended to the end of the collection.
            AddImages(fileNames, backgroundAdd, -1);
        }

        /// <summary>
        /// When an owner control exists and backgroundAdd is true, the work runs on a background
        /// thread that copies the caller's UI culture, so resource strings for the demo message
        /// match the UI language. In every other case the batch runs synchronously.
        /// </summary>
        public void AddImages(string[] fileNames, bool backgroundAdd, int index)
        {
            _addFromScanner = false;
            // The owner is resolved once, before the worker starts, and is captured by the lambda.
            var owner = OwnerControl != null ? OwnerControl : OwnerPtr == null ? null : Control.FromHandle(OwnerPtr.Value);
            if (OnImagesBeforAddedEvent != null)
                OnImagesBeforAddedEvent();
            Action addFun = () =>
            {
                ImageObject lastIo = null;
                var removedByLicense = false;
                foreach (var fileName in fileNames)
                {
                    // The check runs before each file against the live count. For example, with 19
                    // items and two single images, the first brings the count to 20 and the second
                    // stops the batch with removedByLicense set.
                    if (!IsActivated && ImageCollection.Count >= DemoLicenseCountViewImages)
                    {
                        removedByLicense = true;
                        break;
                    }
                    try
                    {
                        var io = new ImageObject(fileName);
                        // Files of any other type are skipped with continue, so they also cannot
                        // become Current.
                        switch (io.GetFileType().FileType)
                        {
                            case FileType.Tiff:
                            case FileType.Pdf:
                                // index and removedByLicense are passed by ref so that page
                                // insertion advances the caller's index and a limit reached inside
                                // a multipage file is reported. The next loop iteration then stops
                                // at the check above.
                                AddImagesFromMultiFiles(io, ref index, ref removedByLicense);
                                break;
                            case FileType.Image:
                                AddToImageCollection(io, index);
                                // Inserting at a fixed index keeps the files in their given order.
                                // For example, A and B with index 2 land at positions 2 and 3.
                                if (index != -1)
                                    index++;
                                break;
                            default:
                                continue;
                        }

                        // Only the first accepted file of the batch becomes Current; for a PDF or
                        // TIFF, its first page, as the pages are what the collection holds.
                        if (lastIo == null)
                        {
                            lastIo = io.IsImage() ? io : io.GetInnerPages(true).FirstOrDefault();
                            ImageCollection.Current = lastIo;
                        }
                    }
                    catch
                    {
                    }
                }
                if (OnImagesAddedEvent != null)
                {
                    // The event is marshalled only when the owner is usable from another thread.
                    // Otherwise it is raised inline, which on the background thread means a worker
                    // thread.
                    if (owner != null && owner.InvokeRequired && owner.IsHandleCreated && !owner.IsDisposed && !owner.Disposing && owner.Visible)
                        owner.BeginInvoke(OnImagesAddedEvent);
                    else
                        OnImagesAddedEvent();
                }
                // The demo notice needs an owner window, so with no owner a truncated load ends
                // silently.
                if (removedByLicense && owner != null)
                {
                    Action actionMsg = () => MessageBox.Show(owner, string.Format(Resources.DemoUploadRestrictionText, DemoLicenseCountViewImages), Resources.Information, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    {
                        if (owner.InvokeRequired && owner.IsHandleCreated && !owner.IsDisposed && !owner.Disposing && owner.Visible)
                            owner.BeginInvoke(actionMsg);
                        else
                            actionMsg();
                    }
                }
            };
            if (owner != null)
            {
                if (backgroundAdd)
                {
                    new Thread(new ThreadStart(addFun))
                    {
                        IsBackground = true,
                        CurrentUICulture = Thread.CurrentThread.CurrentUICulture
                    }.Start();
                    return;
                }
            }
            addFun();
        }

        /// <summary>
        /// The collection is changed right away on the calling thread, but the thumbnail, scrolling
        /// and OnImageAddEvent run in an action that may be queued with BeginInvoke. The thumbnail
        /// size comes from the mini preview control when one is set. Returns the same object it was
        /// given.
        /// </summary>
        private ImageObject AddToImageCollection(ImageObject img, int index)
        {
            if (MiniPreViewCtrl != null)
            {
                img.TrumbnailHeight = MiniPreViewCtrl.ImageSize.Height;
                img.ThumbnailWidth = MiniPreViewCtrl.ImageSize.Width;
            }
            img.CreateAndGetTempFileName(false);
            if (index == -1)
                ImageCollection.Add(img);
            else
                ImageCollection.Insert(index, img);
            Action action = () =>
            {
                if (MiniPreViewCtrl != null)
                    MiniPreViewCtrl.AddItem(img, index);
                // ScrollOnAddedItem true always scrolls, false never scrolls, and null scrolls
                // only when _addFromScanner is set.
                if (ScrollOnAddedItem == true || (ScrollOnAddedItem == null && _addFromScanner))
                    _controlsManager.ScrollToItem(img);
                if (OnImageAddEvent != null)
                    OnImageAddEvent(img);
            };
            var f = OwnerControl ?? (OwnerPtr == null ? null : Control.FromHandle(OwnerPtr.Value));
            if (f != null && f.InvokeRequired && f.IsHandleCreated && !f.IsDisposed && !f.Disposing && f.Visible)
                f.BeginInvoke(action);
            else
                action();
            return img;
        }

        private void RemoveFromImageCollection(ImageObject img)
        {
            // Unlike adding, the removal from the collection itself is inside the marshalled
            // action. When BeginInvoke is used, the item is still in the collection after this
            // method returns.
            Action action = () =>
            {
                ImageCollection.Remove(img);
                if (MiniPreViewCtrl != null)
                    MiniPreViewCtrl.RemoveItems(new[] { img });
            };
            var f = OwnerControl ?? (OwnerPtr == null ? null : Control.FromHandle(OwnerPtr.Value));
            if (f != null && f.InvokeRequired && f.IsHandleCreated && !f.IsDisposed && !f.Disposing && f.Visible)
                f.BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// The placeholder is inserted first. After the first real page is inserted at the same
        /// index, the placeholder is removed. For example, with index 5 the placeholder goes to 5,
        /// page 1 is inserted at 5 and pushes it to 6, index becomes 6, and removing the
        /// placeholder leaves page 1 at 5 and page 2 next at 6.
        /// </summary>
        private void AddImagesFromMultiFiles(ImageObject io, ref int index, ref bool removedByLicense)
        {
            var removeLastIO = true;
            var renewFromWait = false; //заменить старые превью

            // Resources.wait is converted to bytes so the placeholder can be built like any
            // file-backed ImageObject.
            var ioWait = new ImageObject(ImageHelper.ImageToByteArray(Resources.wait)); //добавим пустышку - чтоб не было установки превью (она блокирует интерфейс)

            //получаем список страниц и сохраняем во временные файлы
            try
            {
                AddToImageCollection(ioWait, index);

                foreach (var io1 in io.GetInnerPages(true))
                {
                    AddToImageCollection(io1, index);
                    if (index != -1)
                        index++;

                    // The flag makes the placeholder removal happen once, right after the first
                    // page appears.
                    if (removeLastIO)
                    {
                        renewFromWait = true;
                        removeLastIO = false;
                        RemoveFromImageCollection(ioWait);
                    }

                    // The limit is checked after every page, so a long PDF is cut off partway. The
                    // placeholder has already been scheduled for removal by then.
                    if (!IsActivated && ImageCollection.Count >= DemoLicenseCountViewImages)
                    {
                        removedByLicense = true;
                        break;
                    }
                }
            }
            finally
            {
                // If the file yields no pages, or GetInnerPages throws before the first one, the
                // placeholder is removed here. The exception still propagates to AddImages, where
                // it is swallowed.
                if (!renewFromWait)
                    RemoveFromImageCollection(ioWait);
            }
        }

        /// <summary>
        /// deleteAll takes a ToList snapshot so that removing items does not change the sequence
        /// being enumerated. A null selection returns without changes. MiniPreViewCtrl must be set,
        /// because the batch runs inside its SafeUpdateImages. Afterwards Current becomes the first
        /// remaining item, or null when the collection is empty.
        /// </summary>
        public void DeleteSelectedImages(bool deleteAll = false)
        {
            if (_controlsManager == null)
                return;
            var imgToDelete = deleteAll ? ImageCollection.ToList() : _controlsManager.GetSelectedImages();
            if (imgToDelete == null)
                return;
            MiniPreViewCtrl.SafeUpdateImages(() =>
            {
                foreach (var img in imgToDelete)
                    ImageCollection.Remove(img);
                _controlsManager.RemoveItems(imgToDelete);
                ImageCollection.Current = ImageCollection.FirstOrDefault();
            });
        }

        #region передвижение

        public ImageObject Current
        {
            get { return ImageCollection.Current; }
        }

        public bool ToNext()
        {
            var next = ImageCollection.ToNext();
            return next;
        }

        public bool ToPrevious()
        {
            var previous = ImageCollection.ToPrevious();
            return previous;
        }


        public bool IsLast()
        {
            return ImageCollection.IsLast();
        }

        public bool IsFirst()
        {
            return ImageCollection.IsFirst();
        }


        /// <summary>
        /// The position is captured before the move so that the thumbnails swap the old and new
        /// slots. For example, current at 4 gives Swap(4, 3). Nothing is swapped if the collection
        /// refuses the move.
        /// </summary>
        public bool MoveBackCurrentImage()
        {
            var p = ImageCollection.CurPosition;
            var moveBackCurrentImage = ImageCollection.MoveBackCurrentImage();
            if (moveBackCurrentImage) MiniPreViewCtrl.Swap(p, p - 1);

            return moveBackCurrentImage;
        }

        /// <summary>
        /// Same as MoveBackCurrentImage in the other direction. For example, current at 4 gives
        /// Swap(4, 5).
        /// </summary>
        public bool MoveForwardCurrentDocument()
        {
            var p = ImageCollection.CurPosition;
            var moveForwardCurrentImage = ImageCollection.MoveForwardCurrentImage();
            if (moveForwardCurrentImage) MiniPreViewCtrl.Swap(p, p + 1);

            return moveForwardCurrentImage;
        }
        #endregion


        #region сохранение
        /// <summary>
        /// The DPI falls back to 300 when no Resolution is given; that value goes to the
        /// constructor, and the explicit setters run only when Resolution is present. Duplex and
        /// ISIS are applied only when their nullable settings have values.
        /// </summary>
        public void GetImagesFromScanner(string scannerName, ScanSettings scanSettings, Action<string[], string> onPostAllCallback = null)
        {
            var dpi = scanSettings.Resolution == null ? 300 : scanSettings.Resolution.Dpi;
            var sc = new Scanner(dpi,
                                        scanSettings.UseDocumentFeeder == true,
                                        true,
                                        scanSettings.SupportWrapperInWIA,
                                        false);
            sc.SetScanner(scannerName);
            sc.SetColor(scanSettings.Color);
            sc.SetShowUI(scanSettings.ShowUI);
            sc.SetSupportWrapperInWIA(scanSettings.SupportWrapperInWIA);
            sc.SetSupportLogger(scanSettings.SupportLogger);
            sc.SetSupportScanRepeater(scanSettings.SupportScanRepeater);
            sc.SetShowIndicator(scanSettings.ShowIndicator);
            sc.SetUseScannerSettings(scanSettings.UseScannerSettings);

            if (scanSettings.UseDuplex != null)
                sc.SetUseDuplex(scanSettings.UseDuplex.Value);
            if (scanSettings.Resolution != null)
                sc.SetResolution(scanSettings.Resolution.Dpi);
            if (scanSettings.Resolution != null)
                sc.SetDirectionDpi(scanSettings.Resolution.DirectionDpi);

            if (scanSettings.EnableIsIsScanning != null)
                sc.SetEnableIsis(scanSettings.EnableIsIsScanning.Value);

            // Each transferred file is added synchronously on whatever thread the scanner raises
            // the event, one file per call.
            sc.PostTransfer += (fileName, error, countScaned) =>
            {
                if (ImageCollection != null)
                    AddImages(new[] { fileName }, false);
            };

            // The handler reads the shared field when the event fires, not the parameter. Another
            // call to this method before the transfers finish replaces the callback that will run.
            sc.PostAllTransfers += (files, errorString) =>
            {
                if (_callBackAction != null)
                    _callBackAction(files, errorString);
            };
            // The field is assigned before Scan starts so it is in place before any transfer
            // completes.
            _callBackAction = onPostAllCallback;
            sc.Scan();
        }

        public string[] GetTwainScannerList(bool showOnlyWIAScanners, bool showTwainPriorScanners, bool showIsIsScanners = true)
        {
            // The scanner is disposed once the list is copied into an array. showIsIsScanners only
            // affects construction.
            using (var sc = new Scanner(showIsIsScanners))
                return sc.GetTwainScannerList(showOnlyWIAScanners, showTwainPriorScanners).ToArray();
        }

        private Action<string[], string> _callBackAction;


        /// <summary>
        /// сохранить изображения на локальный компьютер
        /// </summary>
        /// <param name="imagesToSave">Список изображений для сохранения</param>
        /// <param name="imageType">режим сохранения - png, tiff, pdf и тд.</param>
        /// <param name="fileName">имя файла для сохранения</param>
        public void SaveImages(List<ImageObject> imagesToSave, ImageTypeSettings imageType, string fileName)
        {
            // Null or empty input writes nothing.
            if (imagesToSave == null || imagesToSave.Count == 0)
                return;

            // multiple is computed before the demo truncation. Since truncation keeps 3 items, the
            // naming mode is the same either way.
            var multiple = imagesToSave.Count > 1;
            var fileCnt = 1;
            var saveFI = new FileInfo(fileName);

            var showDemoMsg = false;
            if (!IsActivated && imagesToSave.Count > DemoLicenseCountSaveImages)
            {
                // This trims the caller's own list. For example, 5 images become the first 3, with
                // 2 removed from index 3.
                imagesToSave.RemoveRange(DemoLicenseCountSaveImages, imagesToSave.Count - DemoLicenseCountSaveImages);
                showDemoMsg = true;
            }

            switch (imageType)
            {
                case ImageTypeSettings.Jpeg:
                    {
                        foreach (var img in imagesToSave)
                        {
                            // With several images, each file gets a counter suffix in the target
                            // folder. For example, scan.jpg becomes scan_1.jpg, scan_2.jpg and
                            // scan_3.jpg. A single image uses fileName unchanged.
                            var external = multiple ? Path.Combine(saveFI.DirectoryName,
                                                                   Path.GetFileNameWithoutExtension(saveFI.Name) + "_" + (fileCnt++) +
                                                                   saveFI.Extension)
                                                    : fileName;
                            img.GetJpegData().SaveBytesToJpeg(external);
                        }
                    }

                    break;
                case ImageTypeSettings.Tiff:
                    foreach (var img in imagesToSave)
                    {
                        var external = multiple ? Path.Combine(saveFI.DirectoryName,
                                                               Path.GetFileNameWithoutExtension(saveFI.Name) + "_" + (fileCnt++) +
                                                               saveFI.Extension)
                                                : fileName;

                        // One page per file, so the page callback ignores its index and returns
                        // the current image.
                        ImageSaveHelper.SaveToTiff(1, external, (index) => img.GetImageForAction() as System.Drawing.Bitmap);
                    }
                    break;
                case ImageTypeSettings.Pdf:
                    foreach (var img in imagesToSave)
                    {
                        var external = multiple ? Path.Combine(saveFI.DirectoryName,
                                                               Path.GetFileNameWithoutExtension(saveFI.Name) + "_" + (fileCnt++) +
                                                               saveFI.Extension)
                                                : fileName;
                        SaveBytesToPdf(new[] { img }, external);
                    }
                    break;
                case ImageTypeSettings.MultipagePdf:
                    {
                        // Every remaining image goes into one PDF at fileName, with no suffixes.
                        SaveBytesToPdf(imagesToSave,fileName);
                    }
                    break;
                case ImageTypeSettings.MultipageTiff:
                    // The callback maps each page index straight into the list, so page order
                    // follows the list order.
                    ImageSaveHelper.SaveToTiff(imagesToSave.Count, fileName,
                                               (index) =>
                                                   imagesToSave[index].GetImageForAction() as
                                                   System.Drawing.Bitmap);
                    break;
            }

            // The exception is thrown only after every file has been written, so the truncated
            // output is already on disk when the caller sees it.
            if (showDemoMsg)
                throw new Exception(string.Format(Resources.SaveComplete + ". " + Resources.DemoSaveRestrictionText, DemoLicenseCountSaveImages));
        }

        public void CreateBookletFromFile(int leftMargin, int rightMargin, string sourceFileName, string destFileName)
        {
            // No demo limit applies here. The destination is written only when the creator returns
            // a buffer, so a null result leaves any existing file untouched.
            var creator = new ExportTools.PdfHelper.BookletCreator(leftMargin, rightMargin);
            var buf = creator.CreateFromFile(sourceFileName);
            if (buf != null)
                File.WriteAllBytes(destFileName, buf);
        }

        public void CreateBookletFromImages(int leftMargin, int rightMargin, List<ImageObject> imagesToSave, string destFileName)
        {
            if (imagesToSave == null || imagesToSave.Count == 0)
                return;
            var showDemoMsg = false;
            if (!IsActivated && imagesToSave.Count > DemoLicenseCountSaveImages)
            {
                // This trims the caller's list in the same way as SaveImages.
                imagesToSave.RemoveRange(DemoLicenseCountSaveImages, imagesToSave.Count - DemoLicenseCountSaveImages);
                showDemoMsg = true;
            }

            var creator = new ExportTools.PdfHelper.BookletCreator(leftMargin, rightMargin);
            // Indexes past the end of the list produce null instead of throwing.
            var buf = creator.Create(imagesToSave.Count, (index) => imagesToSave.Count >= index + 1 ? imagesToSave[index].GetImageForAction() as System.Drawing.Bitmap : null);
            if (buf != null)
                File.WriteAllBytes(destFileName, buf);

            if (showDemoMsg)
                throw new Exception(string.Format(Resources.SaveComplete + ". " + Resources.DemoSaveRestrictionText, DemoLicenseCountSaveImages));
        }

        public void SaveBytesToPdf(IEnumerable<ImageObject> ios, string path)
        {
            byte[] buf;
            using (var pdfCr = ExportTools.PdfHelper.Helper.GetCreator())
                buf = pdfCr.GenerateLetter(false, ios.Count(), (index) => string.Empty, (index) => ios.ElementAt(index).Data);  //сгенер. pdf
            // File.Create replaces any existing file at path.
            using (var fs = File.Create(path))
            {
                fs.Write(buf, 0, buf.Length);
                fs.Flush();
                fs.Close();
            }
        }

        public bool MoveCurrentImageToPosition(int position)
        {
            // Asking for the current position reports success without touching the collection or
            // the thumbnails.
            if (position == ImageCollection.CurPosition)
                return true;

            var p = ImageCollection.CurPosition;
            var moveImageToPosition = ImageCollection.MoveToPosition(position);

            // The thumbnails swap the old and new positions only after the collection reports a
            // successful move.
            if (moveImageToPosition)
                MiniPreViewCtrl.Swap(p, position);

            return moveImageToPosition;
        }
        #endregion
    }
}

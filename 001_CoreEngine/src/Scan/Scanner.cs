/*
 * Wraps a scanning component in a COM-visible object that a host can configure, run a scan with,
 * and get per-page and completion events from. The setter methods write straight into the
 * ScanProcessor. Scan then either drives the ScanProcessor in this process or starts a helper
 * executable and reads its standard output line by line. Both paths lead into the same private
 * handlers, which record saved file names, update the wait indicator and raise the public events
 * through BeginInvoke on the hidden FormMessageHookWrapper form. _process is set only while a
 * helper run is active and is cleared on completion; thumbnail, PDF page and TIFF frame helpers
 * read files from disk independently of scanning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ExportTools;
using ImageProcessing;
using TwainDotNet;
using TwainDotNet.WinForms;
using Utilities;



using System.Security.Permissions;
using System.EnterpriseServices;




namespace CoreEngine.Scan
{

    /// <summary>
    /// Exposed to COM with an automatic dual interface under the given ProgId, with events sourced
    /// from IComEvents; the parameterless constructor and the one taking only supportIsIs exist
    /// because COM creation cannot pass the full argument list.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A08CFFF3-4DA7-4FDF-9526-FE2087B04BEE")]
    [ProgId("CoreEngine.Com")]
    [ComSourceInterfaces(typeof(IComEvents))]
    [Transaction(TransactionOption.Disabled)]
    public class Scanner : IDisposable
    {

       /// <summary>
       /// Receives the count passed to OnBeforeTransferEvent; the wait text shows that count plus
       /// one as the page number.
       /// </summary>
       public event BeforeTransferEventHandler BeforeTransfer;
       /// <summary>
       /// Receives the saved file name, which is empty when the in-process path delivered no bytes,
       /// plus the error text and the page count.
       /// </summary>
       public event PostTransferEventHandler PostTransfer;
       /// <summary>
       /// Receives a snapshot of every file name recorded since the last Scan call, plus the error
       /// text.
       /// </summary>
       public event PostAllTransfersEventHandler PostAllTransfers;


       /// <summary>
       /// Cursor for GetNextScanner; -1 means the list must be reloaded on the next call.
       /// </summary>
       private int _indexOfScannerList = -1;
        private List<string> _scannerList = new List<string>();
        /// <summary>
        /// Cursor for GetNextColor; -1 means the name list is rebuilt on the next call.
        /// </summary>
        private int _indexOfColor = -1;
        private List<string> _colorList = new List<string>();
        /// <summary>
        /// Filled by OnPostTransferEvent in arrival order, empty names included, and cleared at the
        /// start of each Scan.
        /// </summary>
        private List<string> _curScanedFileNames = new List<string>();

        private bool ShowOnlyWIAScanners;

        private bool ShowTwainPriorScanners;

        private ScanProcessor ScanProcessor;

        /// <summary>
        /// Hidden form that owns the message boxes, marshals events to its thread, and supplies the
        /// window handle passed to the helper process.
        /// </summary>
        private FormMessageHookWrapper _wrapper;

        /// <summary>
        /// Created lazily by TmpDirName or by the first OnBeforeTransferEvent; once set it is never
        /// replaced.
        /// </summary>
        private string _tmpDirName;

        /// <summary>
        /// Non-null only between ScanWithWrapper starting the helper and OnPostAllTransfersEvent
        /// clearing it.
        /// </summary>
        private Process _process;

        /// <summary>
        /// True only while BreakScan is writing to the helper, so a reply written at the same
        /// moment by ProcessOutputDataReceived is "HACK_closed" instead of "OK".
        /// </summary>
        private bool _aborted;

        /// <summary>
        /// When true, Scan sends devices whose names mark them as WIA, and not as cameras, to the
        /// helper process.
        /// </summary>
        private bool _supportWrapperInWIA;

        public Scanner(int? resolution, bool feeder, bool userLetterFormatter, bool supportWrapperInWIA, bool supportIsIs = false)
        {
            ScanProcessor = new ScanProcessor();
            // The callback hands the wrapper form to ScanProcessor.SetMessageHook, so the
            // processor gets its window through the wrapper and not directly.
            _wrapper = new FormMessageHookWrapper(f =>
            {
                ScanProcessor.SetMessageHook(f);
            });
            ScanProcessor.Resolution = resolution;
            ScanProcessor.Feeder = feeder;
            ScanProcessor.UserLetterFormatter = userLetterFormatter;
            ScanProcessor.SupportLogger = false;
            ScanProcessor.EnableIsIsScanning = supportIsIs;
            _supportWrapperInWIA = supportWrapperInWIA;
            // Joining the current thread with a timeout can never complete, so this just blocks
            // for 100 ms.
            Thread.CurrentThread.Join(100);
            ScanProcessor.OnBeforeTransferEvent += OnBeforeTransferEvent;
            ScanProcessor.OnPostTransferEvent += OnPostTransferEvent;
            ScanProcessor.OnPostAllTransfersEvent += OnPostAllTransfersEvent;
            // Runs on the wrapper's thread through Invoke, so the calling thread blocks until the
            // user answers; it returns true only for Yes.
            ScanProcessor.CallBackRepeaterMessage =
                () =>
                (bool)_wrapper.Invoke(new Func<bool>(() =>
                    {
                        // The form is raised above other windows so the owned message box is
                        // visible, and TopMost is reset in the finally block even if the box
                        // throws.
                        _wrapper.TopMost = true;
                        _wrapper.TopLevel = true;
                        try
                        {
                            // Pending window messages are processed before the modal box is shown.
                            Application.DoEvents();
                            var result = MessageBox.Show(_wrapper,
                                                         CoreEngine.Properties.Resources.ScanRepeaterQuestion + "?",
                                                         CoreEngine.Properties.Resources.Question,
                                                         MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                                         MessageBoxDefaultButton.Button1);
                            return result == DialogResult.Yes;
                        }
                        finally
                        {
                            _wrapper.TopMost = false;
                        }
                    }));
        }

        // com
        public Scanner() : this(300, true, true, true, false)
        {
        }

        // com
        public Scanner(bool supportIsIs) : this(300, true, true, true, supportIsIs)
        {
        }

        public string TmpDirName
        {
            // The first read creates the temp directory; later reads return the cached path,
            // including one set earlier by OnBeforeTransferEvent.
            get
            {
                if (_tmpDirName == null)
                {
                    _tmpDirName = SaveHelperImageToTemp.PrepareTmpImagesDirectory(false);
                }
                return _tmpDirName;
            }
        }

        [ComVisible(true)]
        [AutoComplete]
        public void SetSupportWrapperInWIA(bool status)
        {
            _supportWrapperInWIA = status;
        }

        [ComVisible(true)]
        [AutoComplete]
        public void SetResolution(int? resolution)
        {
            // After Dispose the processor is null, and the value is silently dropped.
            if (ScanProcessor != null)
            {
                ScanProcessor.Resolution = resolution;
            }
        }

        [ComVisible(true)]
        [AutoComplete]
        public void SetDirectionDpi(DirectionDpiSettings directionDpi)
        {
            if (ScanProcessor != null)
            {
                ScanProcessor.DirectionDpi = directionDpi;
            }
        }

        [AutoComplete]
        [ComVisible(true)]
        private void OnBeforeTransferEvent(int obj)
        {
            OnBeforeTransferEvent((string)null, obj);
        }

        [ComVisible(true)]
        [AutoComplete]
        private void OnBeforeTransferEvent(string path, int countScaned)
        {
            // Only the first call of a scan sets the directory; the helper path supplies its own
            // path, and any later paths are ignored.
            if (_tmpDirName == null)
            {
                if (path == null)
                {
                    path = SaveHelperImageToTemp.PrepareTmpImagesDirectory(false);
                }
                _tmpDirName = path;
            }
            // When NextStep returns false, the helper is told to stop; for example a count of 0
            // shows page 1.
            if (!WaitingHelper.NextStep(CoreEngine.Properties.Resources.ScanningPage + " " + (countScaned + 1)))
            {
                BreakScan();
            }
            // Queued without waiting, so this method returns before the host's handler runs.
            _wrapper.BeginInvoke(new Action(() =>
            {
                if (BeforeTransfer != null)
                {
                    BeforeTransfer(countScaned);
                }
            }));
        }

        [AutoComplete]
        [ComVisible(true)]
        private void BreakScan()
        {
            // Only the helper-process path sets _process, so in the in-process TWAIN path this
            // does nothing. A helper that has already ended needs no answer.
            if (_process == null || _process.HasExited)
            {
                return;
            }
            _aborted = true;
            _process.StandardInput.WriteLine("HACK_closed");
            _aborted = false;
        }

        [ComVisible(true)]
        [AutoComplete]
        private void OnPostTransferEvent(byte[] scan, string error, int countScaned)
        {
            string fileName = scan != null ? SaveHelperImageToTemp.GenearateFileName(TmpDirName, countScaned) : string.Empty;
            if (scan != null)
            {
                SaveHelperImageToTemp.SaveToFile(fileName, scan);
                scan = null;
            }
            OnPostTransferEvent(fileName, error, countScaned);
        }

        [ComVisible(true)]
        [AutoComplete]
        private void OnPostTransferEvent(string fileName, string error, int countScaned)
        {
            // Recorded on the calling thread before marshalling, so the list order follows the
            // order of the transfer calls.
            _curScanedFileNames.Add(fileName);
            _wrapper.BeginInvoke(new Action(() =>
            {
                // The modal error box runs inside the queued action, so PostTransfer fires only
                // after the user dismisses it.
                if (!string.IsNullOrEmpty(error))
                {
                    MessageBox.Show(error, CoreEngine.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                if (PostTransfer != null)
                {
                    PostTransfer(fileName, error, countScaned);
                }
            }));
        }

        [AutoComplete]
        [ComVisible(true)]
        private void OnPostAllTransfersEvent(string errorString)
        {
            WaitingHelper.SetText(CoreEngine.Properties.Resources.ScanningCompletion + "...");
            Action finish = () =>
            {
                BreakScan();
                _process = null;
                _wrapper.Hide();
                // Closes the wait indicator if it is still open, then processes messages so it can
                // go away.
                if (WaitingHelper.IsWaiting)
                {
                    WaitingHelper.Abort();
                    Application.DoEvents();
                }
                if (!string.IsNullOrEmpty(errorString))
                {
                    MessageBox.Show(_wrapper, errorString, CoreEngine.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // The lambda captures the parameter, so after an error box is shown,
                    // PostAllTransfers receives an empty error string.
                    errorString = string.Empty;
                }
            };
            if (_wrapper.InvokeRequired)
            {
                _wrapper.Invoke(finish);
            }
            else
            {
                finish();
            }
            if (PostAllTransfers != null)
            {
                // ToArray takes a snapshot, so a later Scan clearing the list does not change the
                // array the host receives.
                _wrapper.BeginInvoke(PostAllTransfers, new object[] { _curScanedFileNames.ToArray(), errorString });
            }
        }

        [AutoComplete]
        [ComVisible(true)]
        public string[] GetTwainScannerList()
        {
            return GetTwainScannerList(ShowOnlyWIAScanners, ShowTwainPriorScanners);
        }

        [AutoComplete]
        [ComVisible(true)]
        public string[] GetTwainScannerList(bool ShowOnlyWIAScanners, bool ShowTwainPriorScanners)
        {
            // The form is shown during enumeration and hidden in the finally block, even when
            // enumeration throws.
            _wrapper.Show();
            try
            {
                return ScanProcessor.GetTwainScannerList(ShowOnlyWIAScanners, ShowTwainPriorScanners).ToArray();
            }
            finally
            {
                _wrapper.Hide();
            }
        }

        [ComVisible(true)]
        [AutoComplete]
        public string GetNextScanner()
        {
            if (_indexOfScannerList == -1)
            {
                _wrapper.Show();
                try
                {
                    _scannerList = ScanProcessor.GetTwainScannerList(ShowOnlyWIAScanners, ShowTwainPriorScanners);
                }
                finally
                {
                    _wrapper.Hide();
                }
            }
            _indexOfScannerList++;
            if (_indexOfScannerList < _scannerList.Count())
            {
                return _scannerList[_indexOfScannerList];
            }
            if (_indexOfScannerList == _scannerList.Count)
            {
                _indexOfScannerList = -1;
            }
            return null;
        }

        [AutoComplete]
        [ComVisible(true)]
        public string GetNextColor()
        {
            if (_indexOfColor == -1)
            {
                _colorList = new List<string>(Enum.GetNames(typeof(ScanProcessor.ScanColorSettings)));
            }
            _indexOfColor++;
            if (_indexOfColor < _colorList.Count())
            {
                return _colorList[_indexOfColor];
            }
            if (_indexOfColor == _colorList.Count())
            {
                _indexOfColor = -1;
            }
            return null;
        }

        [AutoComplete]
        [ComVisible(true)]
        public void SetScanner(int index)
        {
            string[] scanners = GetTwainScannerList();
            SetScanner(scanners[index]);
        }

        [AutoComplete]
        [ComVisible(true)]
        public void SetScanner(string scanName)
        {
            // Null or empty names throw an Exception whose message is "scanName".
            if (string.IsNullOrEmpty(scanName))
            {
                throw new Exception("scanName");
            }
            ScanProcessor.DefaultScannerName = scanName;
        }

        [AutoComplete]
        [ComVisible(true)]
        public void SetUseScannerSettings(bool value)
        {
            ScanProcessor.UseScannerSettings = value;
        }

        [AutoComplete]
        [ComVisible(true)]
        public void SetUseDuplex(bool value)
        {
            ScanProcessor.UseDuplex = value;
        }

        [ComVisible(true)]
        [AutoComplete]
        public void SetBrightness(short brightness)
        {
            ScanProcessor.Brightness = brightness;
        }

        [ComVisible(true)]
        [AutoComplete]
        public void SetContrast(short contrast)
        {
            ScanProcessor.Contrast = contrast;
        }

        [AutoComplete]
        [ComVisible(true)]
        public void SetColor(string color)
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
            // not in ScanColorSettings.
            ScanProcessor.Color = (ScanProcessor.ScanColorSettings)Enum.Parse(typeof(ScanProcessor.ScanColorSettings), color);
        }

        [AutoComplete]
        [ComVisible(true)]
        public void SetDPI(int dpi)
        {
            // Writes the same property as SetResolution, but with no null check.
            ScanProcessor.Resolution = dpi;
        }

        [AutoComplete]
        [ComVisible(true)]
        public void SetShowIndicator(bool status)
        {
            ScanProcessor.ShowIndicator = status;
        }

        [AutoComplete]
        [ComVisible(true)]
        public void SetSupportLogger(bool status)
        {
            ScanProcessor.SupportLogger = status;
        }

        [ComVisible(true)]
        [AutoComplete]
        public void SetSupportScanRepeater(bool status)
        {
            ScanProcessor.SupportScanRepeater = status;
        }

        [ComVisible(true)]
        [AutoComplete]
        public void SetShowProgress(bool showProgress)
        {
            // Sets the same property as SetShowIndicator.
            ScanProcessor.ShowIndicator = showProgress;
        }

        [ComVisible(true)]
        [AutoComplete]
        public void SetShowUI(bool showUI)
        {
            ScanProcessor.ShowUI = showUI;
        }

        [ComVisible(true)]
        public void SetUserLetterFormatter(bool validateA4)
        {
            ScanProcessor.UserLetterFormatter = validateA4;
        }

        [ComVisible(true)]
        [AutoComplete]
        public void SetEnableIsis(bool enableIsIs)
        {
            ScanProcessor.EnableIsIsScanning = enableIsIs;
        }

        [ComVisible(true)]
        [AutoComplete]
        public void Scan()
        {
            // The completion event reports the files of this scan only.
            _curScanedFileNames.Clear();
            _wrapper.Show();
            bool useWrapper;
            if (_supportWrapperInWIA)
            {
                // Needs DefaultScannerName to be non-null when the WIA option is on. For example,
                // "WIA-Flatbed" contains "wia-" and goes to the helper, while "WIA Webcam"
                // contains "cam" and stays in process.
                string scannerName = ScanProcessor.DefaultScannerName.ToLower().Trim();
                bool isCamera = scannerName.IndexOf("vga") >= 0 || scannerName.IndexOf("cam") >= 0;
                useWrapper = !isCamera && !string.IsNullOrEmpty(scannerName) &&
                             (scannerName.IndexOf("wia ") >= 0 || scannerName.IndexOf("wia-") >= 0);
            }
            else
            {
                useWrapper = false;
            }
            if (useWrapper)
            {
                ScanWithWrapper();
                return;
            }
            ScanWithTwain();
        }

        private void ScanWithTwain()
        {
            // If opening fails, the scan is abandoned with no message.
            if (!ScanProcessor.OpenScanner(true))
            {
                return;
            }
            ScanProcessor.BeginScanProcess(true);
            if (!string.IsNullOrEmpty(ScanProcessor.ErrorMessage))
            {
                MessageBox.Show(ScanProcessor.ErrorMessage, CoreEngine.Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Prefixes each double quote with a backslash so it survives command-line splitting, for
        /// example a"b becomes a\"b; null stays null and appends nothing.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            return value == null ? null : value.Replace("\"", "\\\"");
        }

        private void ScanWithWrapper()
        {
            // Any process with the helper's name is killed first, including ones this object did
            // not start.
            foreach (Process running in Process.GetProcessesByName("TwainWrapper"))
            {
                running.Kill();
            }

            var startInfo = new ProcessStartInfo();
            startInfo.ErrorDialog = true;
            // If the start fails, the error dialog is parented to the wrapper form.
            startInfo.ErrorDialogParentHandle = _wrapper.Handle;
            startInfo.FileName = Path.Combine(AssemblyExt.AssemblyDirectory, "TwainWrapper.exe");
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            // Output carries event lines from the helper and input carries the replies, so both
            // streams are redirected.
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardInput = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            // Each setting is sent as a quoted Key=Value pair, with enums sent as integers;
            // Resolution.Value throws InvalidOperationException when the resolution is null.
            var arguments = new StringBuilder();
            arguments.Append("\"" + "Color=" + (int)ScanProcessor.Color + "\" ");
            arguments.Append("\"" + "Resolution=" + ScanProcessor.Resolution.Value + "\" ");
            arguments.Append("\"" + "DirectionDpi=" + (int)ScanProcessor.DirectionDpi + "\" ");
            arguments.Append("\"" + "DefaultScannerName=" + EscapeArgument(ScanProcessor.DefaultScannerName) + "\" ");
            arguments.Append("\"" + "SupportLogger=" + ScanProcessor.SupportLogger.ToString() + "\" ");
            arguments.Append("\"" + "SupportScanRepeater=" + ScanProcessor.SupportScanRepeater.ToString() + "\" ");
            arguments.Append("\"" + "Handle=" + _wrapper.Handle.ToInt32() + "\" ");
            arguments.Append("\"" + "Feeder=" + ScanProcessor.Feeder.ToString() + "\" ");
            arguments.Append("\"" + "UserLetterFormatter=" + ScanProcessor.UserLetterFormatter.ToString() + "\" ");
            arguments.Append("\"" + "ShowIndicator=" + ScanProcessor.ShowIndicator.ToString() + "\" ");
            arguments.Append("\"" + "ShowUI=" + ScanProcessor.ShowUI.ToString() + "\" ");
            arguments.Append("\"" + "Brightness=" + ScanProcessor.Brightness.ToString() + "\" ");
            arguments.Append("\"" + "Contrast=" + ScanProcessor.Contrast.ToString() + "\" ");
            arguments.Append("\"" + "EnableIsIsScanning=" + ScanProcessor.EnableIsIsScanning.ToString() + "\" ");
            // A trailing backslash would escape the closing quote, as in "TmpDir=C:\tmp\", so it
            // is removed. If no directory has been created yet, TmpDir is sent empty.
            if (!string.IsNullOrEmpty(_tmpDirName) && _tmpDirName.Last() == '\\')
            {
                arguments.Append("\"" + "TmpDir=" + EscapeArgument(_tmpDirName.Remove(_tmpDirName.Length - 1)) + "\" ");
            }
            else
            {
                arguments.Append("\"" + "TmpDir=" + EscapeArgument(_tmpDirName) + "\" ");
            }
            startInfo.Arguments = arguments.ToString();

            // The output handler is attached and reading starts immediately after the start, so
            // lines are handled as soon as they arrive.
            _process = Process.Start(startInfo);
            _process.OutputDataReceived += ProcessOutputDataReceived;
            _process.BeginOutputReadLine();
            _process.EnableRaisingEvents = true;

            // The action polls every 100 ms until the helper exits or completion clears _process;
            // cancelling updates the text and sends "HACK_closed" through BreakScan.
            WaitingHelper.Wait(_wrapper, CoreEngine.Properties.Resources.Scanning + "...", -1, true, true,
                new RuningObjectReflection(new Action(() =>
                {
                    WaitingHelper.OnCanceled += (s, e) =>
                    {
                        WaitingHelper.SetText(CoreEngine.Properties.Resources.ScanningCancel + "...");
                        BreakScan();
                    };
                    WaitingHelper.SetText(CoreEngine.Properties.Resources.PreparingScanner + "...");
                    while (_process != null && !_process.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                })), true);
        }

        /// <summary>
        /// Each line is split on semicolons, and the field count must match exactly or the line is
        /// ignored. For example, "OnPostTransfer;file;;2" gives four parts: a file, an empty error
        /// and a count of 2. A semicolon inside a path changes the count.
        /// </summary>
        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data))
            {
                return;
            }
            string[] parts = e.Data.Split(';');
            if (parts == null || parts.Length == 0)
            {
                return;
            }
            Process process = _process;
            try
            {
                switch (parts[0])
                {
                    case "OnBeforeTransferEvent":
                        if (parts.Length == 3)
                        {
                            OnBeforeTransferEvent(parts[1], Convert.ToInt32(parts[2]));
                        }
                        break;
                    case "OnPostTransfer":
                        if (parts.Length == 4)
                        {
                            OnPostTransferEvent(parts[1], parts[2], Convert.ToInt32(parts[3]));
                        }
                        break;
                    case "OnPostAllTransfer":
                        if (parts.Length == 2)
                        {
                            OnPostAllTransfersEvent(parts[1]);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Handler failures are logged and shown to the user but not rethrown, so the reply
                // below is still sent.
                LoggerHelper.WriteException(ex);
                MessageBox.Show(ex.Message);
            }
            // This reply is written after every line from the helper, even when the handler threw,
            // because the helper waits for "OK" or "HACK_closed" before going on. It uses the copy
            // taken before the switch, because OnPostAllTransfersEvent sets _process to null while
            // the line is being handled. A helper that has already ended needs no answer.
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine(_aborted ? "HACK_closed" : "OK");
            }
        }

        [ComVisible(true)]
        [AutoComplete]
        public string SelectFolder()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.ShowDialog();
                return dialog.SelectedPath;
            }
        }

        [AutoComplete]
        [ComVisible(true)]
        public byte[] GetThumbnail(string path, int width, int height)
        {
            if (!string.IsNullOrEmpty(path))
            {
                if (path.EndsWith(".pdf"))
                {
                    try
                    {
                        return PDF2ImageHelper.GetThumbnailBytes(path, height, width, 72, 1);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                        return null;
                    }
                }
                // An unreadable size gives Size.Empty here, which GetThumbnailSize passes through
                // unchanged.
                Size imageDimension = ImageHelper.GetImageDimension(path);
                Size thumbnailSize = GetThumbnailSize(imageDimension, new Size(width, height));
                try
                {
                    using (var creator = new ThumbnailCreator())
                    {
                        creator.DesiredSize = thumbnailSize;
                        creator.GetThumbNail(path);
                        Bitmap thumbnail = creator.ThumbNail;
                        using (var stream = new MemoryStream())
                        {
                            thumbnail.Save(stream, ImageFormat.Png);
                            return stream.ToArray();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        private Size GetThumbnailSize(Size imageDimension, Size newDimension)
        {
            // Scales the longer image side to the larger requested side, keeping the aspect ratio.
            // For example, 4000x3000 asked for 200x150 gives ratio 0.05 and returns 200x150;
            // 3000x4000 asked for 200x100 gives 150x200, taller than requested. The int casts
            // truncate.
            if (imageDimension == Size.Empty)
            {
                return Size.Empty;
            }
            int imageMax = imageDimension.Height > imageDimension.Width ? imageDimension.Height : imageDimension.Width;
            int newMax = newDimension.Height > newDimension.Width ? newDimension.Height : newDimension.Width;
            double ratio = (double)newMax / imageMax;
            return new Size((int)(ratio * imageDimension.Width), (int)(ratio * imageDimension.Height));
        }

        [ComVisible(true)]
        [AutoComplete]
        public byte[] GetPdfAsImageBytes(string path, int pageIndex, int dpi)
        {
            // A null path throws NullReferenceException before the try; other files return null,
            // and so does any conversion failure.
            if (!path.EndsWith(".pdf"))
            {
                return null;
            }
            try
            {
                return PDF2ImageHelper.GetImageBytes(path, pageIndex, dpi);
            }
            catch (Exception)
            {
                return null;
            }
        }

        [ComVisible(true)]
        [AutoComplete]
        public byte[] TiffFrameToArray(string filePath, int frameNumber)
        {
            // The TIFF helper is disposed after the frame bytes are read.
            using (var tiff = new TiffHelper(filePath))
            {
                return tiff.GetImageArray(frameNumber);
            }
        }

        [ComVisible(true)]
        [AutoComplete]
        public int TiffFrameCount(string filePath)
        {
            // Returns the helper's PageNumber as the frame count, then disposes the helper.
            using (var tiff = new TiffHelper(filePath))
            {
                return tiff.PageNumber;
            }
        }

        public void Dispose()
        {
            // The wrapper is hidden and disposed only if it is not already disposed or disposing;
            // fields are nulled so a second Dispose does nothing.
            if (_wrapper != null && !_wrapper.IsDisposed && !_wrapper.Disposing)
            {
                _wrapper.Hide();
                _wrapper.Dispose();
                _wrapper = null;
            }
            if (ScanProcessor != null)
            {
                ScanProcessor.Dispose();
                ScanProcessor = null;
            }
        }
    }
}

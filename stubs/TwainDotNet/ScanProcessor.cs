// Stand-in for the scanner library (not served) and for the scanner device: the devices are the
// subfolders of the folder named by the environment variable TWAIN_STANDIN_DEVICES, and a device's
// pages are its files in name order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TwainDotNet.Interfaces;
using Utilities;

namespace TwainDotNet
{
    /// <summary>
    /// Сканирование с устройства-папки: страницы передаются по одной через очередь сообщений окна,
    /// заданного SetMessageHook.
    /// </summary>
    public class ScanProcessor : IDisposable
    {
        /// <summary>
        /// Режим цвета; имена и порядок те же, что в настройках программы.
        /// </summary>
        public enum ScanColorSettings
        {
            Color,
            Gray,
            BlackAndWhite,
            GrayWithFilter
        }

        private IWindowsMessageHook _messageHook;

        private string _devicePath;

        private bool _break;

        private Control _window;

        public event Action<int> OnBeforeTransferEvent;

        public event Action<byte[], string, int> OnPostTransferEvent;

        public event Action<string> OnPostAllTransfersEvent;

        /// <summary>
        /// Спрашивается после последней страницы при SupportScanRepeater; true - сканировать ещё раз.
        /// </summary>
        public Func<bool> CallBackRepeaterMessage { get; set; }

        public int? Resolution { get; set; }

        public bool Feeder { get; set; }

        public bool UserLetterFormatter { get; set; }

        public bool SupportLogger { get; set; }

        public bool EnableIsIsScanning { get; set; }

        public DirectionDpiSettings DirectionDpi { get; set; }

        public ScanColorSettings Color { get; set; }

        public string DefaultScannerName { get; set; }

        public bool UseScannerSettings { get; set; }

        public bool UseDuplex { get; set; }

        public short Brightness { get; set; }

        public short Contrast { get; set; }

        public bool ShowIndicator { get; set; }

        public bool ShowUI { get; set; }

        public bool SupportScanRepeater { get; set; }

        public string ErrorMessage { get; private set; }

        private static string DevicesPath
        {
            get { return Environment.GetEnvironmentVariable("TWAIN_STANDIN_DEVICES"); }
        }

        public void SetMessageHook(IWindowsMessageHook messageHook)
        {
            _messageHook = messageHook;
        }

        /// <summary>
        /// Имена устройств по алфавиту; при showOnlyWIAScanners только содержащие "WIA".
        /// </summary>
        public List<string> GetTwainScannerList(bool showOnlyWIAScanners, bool showTwainPriorScanners)
        {
            if (string.IsNullOrEmpty(DevicesPath) || !Directory.Exists(DevicesPath))
            {
                return new List<string>();
            }
            return Directory.GetDirectories(DevicesPath)
                .Select(Path.GetFileName)
                .Where(name => !showOnlyWIAScanners || name.Contains("WIA"))
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToList();
        }

        public bool OpenScanner(bool fAllowDS)
        {
            if (!GetTwainScannerList(false, false).Contains(DefaultScannerName))
            {
                ErrorMessage = "Сканер \"" + DefaultScannerName + "\" не найден";
                return false;
            }
            _devicePath = Path.Combine(DevicesPath, DefaultScannerName);
            return true;
        }

        /// <summary>
        /// Ставит сканирование в очередь сообщений окна и сразу возвращает управление.
        /// </summary>
        public bool BeginScanProcess(bool isUI)
        {
            _break = false;
            _window = Control.FromHandle(_messageHook.WindowHandle);
            _window.BeginInvoke(new Action(() => Scan(DeviceFiles(), 0, 0)));
            return true;
        }

        /// <summary>
        /// После вызова страниц больше не передаётся; сканирование завершается OnPostAllTransfersEvent.
        /// </summary>
        public void BreakScan()
        {
            _break = true;
        }

        private string[] DeviceFiles()
        {
            return Directory.GetFiles(_devicePath).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Передаёт файл files[index] как страницу page, а следующий ставит в очередь окна за тем, что
        /// поставили туда обработчики этой страницы: так устройство отдаёт страницы в темпе сканера, очередь
        /// не растёт, и Mono не меняет порядок многих вызовов BeginInvoke, ждущих в ней разом.
        /// </summary>
        private void Scan(string[] files, int index, int page)
        {
            if (!_break && index < files.Length)
            {
                OnBeforeTransferEvent?.Invoke(page);
                if (!_break)
                {
                    OnPostTransferEvent?.Invoke(File.ReadAllBytes(files[index]), null, page);
                    _window.BeginInvoke(new Action(() => Scan(files, index + 1, page + 1)));
                    return;
                }
            }
            if (!_break && SupportScanRepeater && CallBackRepeaterMessage())
            {
                _window.BeginInvoke(new Action(() => Scan(DeviceFiles(), 0, page)));
                return;
            }
            OnPostAllTransfersEvent?.Invoke(null);
        }

        public void Dispose()
        {
            _break = true;
        }
    }
}

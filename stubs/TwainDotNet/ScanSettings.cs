// Stand-in for the scanner library (not served): the scan settings a host hands over for one scan.
using Utilities;

namespace TwainDotNet
{
    /// <summary>
    /// Настройки сканирования. Цвет задаётся именем из ScanProcessor.ScanColorSettings.
    /// </summary>
    public class ScanSettings
    {
        public ResolutionSettings Resolution { get; set; }

        public string Color { get; set; }

        public bool? UseDocumentFeeder { get; set; }

        public bool? UseDuplex { get; set; }

        public bool? EnableIsIsScanning { get; set; }

        public bool ShowUI { get; set; }

        public bool ShowIndicator { get; set; }

        public bool SupportLogger { get; set; }

        public bool SupportScanRepeater { get; set; }

        public bool SupportWrapperInWIA { get; set; }

        public bool UseScannerSettings { get; set; }
    }

    /// <summary>
    /// Разрешение сканирования и направление его подгонки.
    /// </summary>
    public class ResolutionSettings
    {
        public int Dpi { get; set; }

        public DirectionDpiSettings DirectionDpi { get; set; }
    }
}

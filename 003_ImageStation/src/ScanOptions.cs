/*
 * Holds the scanner options as an XML-serializable object, with each value written as an
 * attribute. Every property defaults to off, zero or automatic. Resolution differs from the
 * others: when its value changes, the new value is also written to
 * CoreEngine.ImageObject.DefaultPdfDpi.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ImageStation.Enums;

namespace ImageStation
{
    public class ScanOptions
    {
        private int _resolution;

        /// <summary>
        /// The field is already 0, so setting Resolution to 0 here leaves DefaultPdfDpi untouched.
        /// EnableIsIs and Color are not set here and keep their type defaults.
        /// </summary>
        public ScanOptions()
        {
            ShowUI = false;
            SupportWrapperInWIA = false;
            SupportLogger = false;
            SupportScanRepeater = false;
            ShowIndicator = false;
            DefaultScanner = null;
            Resolution = 0;
            Brightness = 0;
            DirectionDpi = DirectionDpiSettings.Auto;
        }

        /// <summary>
        /// XmlSerializer leaves out an attribute whose value equals its DefaultValue, so the
        /// defaults here must match the constructor's values for reloaded objects to match.
        /// </summary>
        [DefaultValue(null)]
        [XmlAttribute(AttributeName = "DefaultScanner")]
        public string DefaultScanner { get; set; }

        [XmlAttribute(AttributeName = "ShowIndicator")]
        [DefaultValue(false)]
        public bool ShowIndicator { get; set; }

        [DefaultValue(false)]
        [XmlAttribute(AttributeName = "ShowUI")]
        public bool ShowUI { get; set; }

        [XmlAttribute(AttributeName = "SupportLogger")]
        [DefaultValue(false)]
        public bool SupportLogger { get; set; }

        [XmlAttribute(AttributeName = "SupportScanRepeater")]
        [DefaultValue(false)]
        public bool SupportScanRepeater { get; set; }

        [DefaultValue(false)]
        [XmlAttribute(AttributeName = "SupportWrapperInWIA")]
        public bool SupportWrapperInWIA { get; set; }

        [DefaultValue(false)]
        [XmlAttribute(AttributeName = "UseDocumentFeeder")]
        public bool UseDocumentFeeder { get; set; }

        [XmlAttribute(AttributeName = "EnableIsIs")]
        [DefaultValue(false)]
        public bool EnableIsIs { get; set; }

        [DefaultValue(false)]
        [XmlAttribute(AttributeName = "UseScannerSettings")]
        public bool UseScannerSettings { get; set; }

        [XmlAttribute(AttributeName = "Resolution")]
        [DefaultValue(0)]
        public int Resolution
        {
            get { return _resolution; }
            set
            {
                // Only a real change is passed on. Example: setting 300 on a new instance sets
                // DefaultPdfDpi to 300, and setting 300 again does nothing.
                if (value != _resolution)
                {
                    _resolution = value;
                    CoreEngine.ImageObject.DefaultPdfDpi = _resolution;
                }
            }
        }

        [DefaultValue(ScanColorSettings.Color)]
        [XmlAttribute(AttributeName = "Color")]
        public ScanColorSettings Color { get; set; }

        [XmlAttribute(AttributeName = "Brightness")]
        [DefaultValue(0)]
        public short Brightness { get; set; }

        [DefaultValue(DirectionDpiSettings.Auto)]
        [XmlAttribute(AttributeName = "DirectionDpi")]
        public DirectionDpiSettings DirectionDpi { get; set; }
    }
}

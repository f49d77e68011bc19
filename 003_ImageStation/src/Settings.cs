/*
 * Holds the application settings that SettingsManager loads and saves. For XML, the nested option
 * objects and plain values become child elements, and IgnoreVersion becomes an attribute that is
 * left out when it is null.
 */
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using ImageProcessing;

namespace ImageStation
{
    [XmlRoot]
    public class Settings
    {
        public Settings()
        {

        }

        public ScanOptions ScanSettings { get; set; }
        public ProcessingSettings ProcessingSettings { get; set; }
        public Size TrumbnailSize { get; set; }
        public int SplitterDistance { get; set; }

        [DefaultValue(null)]
        [XmlAttribute(AttributeName = "IgnoreVersion")]
        public string IgnoreVersion { get; set; }

        public string LanguageCode { get; set; }
        public string FolderDialogLastSelectedPath { get; set; }
    }
}

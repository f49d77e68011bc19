using System.Xml.Serialization;

namespace ImageProcessing
{
    /// <summary>
    /// Processing settings class
    /// </summary>
    [XmlRoot]
    public class ProcessingSettings
    {

        #region Hamma
        /// <summary>
        /// C value
        /// </summary>
        [XmlElement]
        public double C { get; set; }
         /// <summary>
         /// Hamma value
         /// </summary>
        [XmlElement]
        public double Hamma { get; set; }
        #endregion Hamma

        #region Tresholding

        /// <summary>
        /// White color min border
        /// </summary>
        [XmlElement]
        public byte ColorWhiteMin { get; set; }
        /// <summary>
        /// White color max border
        /// </summary>
        [XmlElement]
        public byte ColorWhiteMax { get; set; }

        /// <summary>
        /// Red color filter min border
        /// </summary>
       
        public int ColorFilterRedMin { get; set; }
        /// <summary>
        /// Red color filter max border
        /// </summary>
        public int ColorFilterRedMax { get; set; }

        /// <summary>
        /// Green color filter min border
        /// </summary>
        public int ColorFilterGreenMin { get; set; }

        /// <summary>
        /// Green color filter max border
        /// </summary>
        public int ColorFilterGreenMax { get; set; }

        /// <summary>
        /// Blue color filter min border
        /// </summary>
        public int ColorFilterBlueMin { get; set; }

        /// <summary>
        /// Blue color filter max border
        /// </summary>
        public int ColorFilterBlueMax { get; set; }
        #endregion Tresholding
    }
}

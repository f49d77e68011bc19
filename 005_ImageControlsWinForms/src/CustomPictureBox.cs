/*
 * Extends PictureBox with an ImageObject and a temporary file name, both of which can be set only
 * from inside this assembly.
 */
using ImageControls.WinForms.Properties;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ImageControls.WinForms
{
    public class CustomPictureBox : PictureBox
    {
        public CoreEngine.ImageObject CurrentImageObject { get; internal set; }
        public string TempFileName { get; internal set; }

        public CustomPictureBox()
            : base()
        {

        }
    }
}

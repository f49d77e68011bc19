using System.Reflection;
using System.Windows.Forms;
using ImageStation.Properties;
using License.Client;

namespace ImageStation
{
    /// <summary>
    /// Окно "О программе": версия программы и тип лицензии.
    /// </summary>
    internal partial class AboutForm : Form
    {
        /// <param name="license">Состояние лицензии; null или неактивированная лицензия означает демо-режим.</param>
        public AboutForm(CorrectLicense license)
        {
            InitializeComponent();

            _lblVersion.Text = string.Format("{0}: {1}", Resources.Version, AssemblyVersion);
            _lblLicenseType.Text = string.Format("{0}: {1}", Resources.LisenceType,
                license != null && license.IsActivated ? license.ProductEdition.GetDescription() : Resources.Demo);
        }

        /// <summary>
        /// Версия сборки программы, например "3.2.0.0".
        /// </summary>
        public static string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
    }
}

/*
 * Edits the scan and language settings held by a SettingsManager. OnLoad fills the controls from
 * the manager's Settings, then sets _settingsLoaded, so that only later edits reach DataChanged
 * and enable Save. Save copies each control back into Settings.ScanSettings, stores the checked
 * language button's Tag as the language code, writes the file through SaveSettingToFile and closes
 * with OK. Picking a language button after load asks CultureManager to change the culture, and
 * CultureChanged then rebinds the two enum combo boxes while keeping their selections. Cancel
 * closes with Cancel and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ImageStation.Enums;
using ImageStation.Entities;
using ImageStation.Properties;
using License.Client;

namespace ImageStation
{
    internal partial class SettingsForm : Form
    {
        /// <summary>
        /// Stays false until FillFormFromSettings has run in OnLoad. While false, DataChanged does
        /// not enable Save and the language buttons do not change the culture, so filling the
        /// controls from code is not taken as a user edit.
        /// </summary>
        private bool _settingsLoaded = false;
        private readonly SettingsManager _settingsManager = null;

        #region Ctors / EventListeners
        public SettingsForm(SettingsManager manager)
        {
            InitializeComponent();

            _settingsManager = manager;

            BindComboBoxFromEnum(typeof(ScanColorSettings), _comboBoxColor);
            BindComboBoxFromEnum(typeof(DirectionDpiSettings), _comboBoxDirectionDPI);
        }


        /// <summary>
        /// Subscribed in OnLoad. The selections are read first because rebinding replaces the
        /// DataSource and clears the selection. Restoring them raises SelectedIndexChanged, which
        /// enables Save because _settingsLoaded is already true by then. A combo that had nothing
        /// selected stays empty.
        /// </summary>
        private void CultureChanged(object sender, CultureChangeEventArgs e)
        {
            var colorValue = _comboBoxColor.SelectedValue;
            var directionDpiValue = _comboBoxDirectionDPI.SelectedValue;

            BindComboBoxFromEnum(typeof(ScanColorSettings), _comboBoxColor);
            BindComboBoxFromEnum(typeof(DirectionDpiSettings), _comboBoxDirectionDPI);

            if (colorValue != null)
            {
                _comboBoxColor.SelectedValue = colorValue;
            }

            if (directionDpiValue != null)
            {
                _comboBoxDirectionDPI.SelectedValue = directionDpiValue;
            }
        }

        /// <summary>
        /// Items must expose Key and Value properties, used as the value and the display text. The
        /// flag is cleared while binding, so the SelectedIndexChanged events raised by the
        /// rebinding do not enable Save, and then restored.
        /// </summary>
        private void BindComboBoxFromEnum(Type enumToBind, ComboBox comboBox)
        {
            // The previous flag is restored in finally, so a failed binding cannot leave it stuck
            // at false.
            var settingsLoaded = _settingsLoaded;
            try
            {
                _settingsLoaded = false;

                comboBox.DisplayMember = "Value";
                comboBox.ValueMember = "Key";
                comboBox.DataSource = enumToBind.ToList();

                // Leaves no item chosen, so the combo shows nothing until a SelectedValue is
                // assigned.
                comboBox.SelectedItem = null; 
            }
            finally
            {
                _settingsLoaded = settingsLoaded;
            }
        }

        private void DataChanged(object sender, EventArgs e)
        {
            if (_settingsLoaded)
            {
                btnSave.Enabled = true;
            }
        }

        /// <summary>
        /// On failure the error is shown and the combo keeps whatever items it already had. With no
        /// saved default scanner, the first scanner is selected and Save is enabled at once, so
        /// that choice can be stored without any edit. If the saved name is not in the list,
        /// nothing is selected.
        /// </summary>
        private void BindScannerListComboBox()
        {
            try
            {
                var host = new CoreEngine.Scan.Scanner(_settingsManager.Settings.ScanSettings.EnableIsIs);
                string[] scanners = host.GetTwainScannerList();


                _scannerComboBox.Items.AddRange(scanners);

            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Resources.GetScannerListError + "\r\n" + ex.Message, Resources.Error, 
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }


            if (_scannerComboBox.Items.Count > 0)
            {
                if (string.IsNullOrEmpty(_settingsManager.Settings.ScanSettings.DefaultScanner))
                {
                    _scannerComboBox.SelectedIndex = 0;
                    btnSave.Enabled = true;
                }
                else
                {
                    foreach (var item in _scannerComboBox.Items.Cast<string>())
                    {
                        if (item == _settingsManager.Settings.ScanSettings.DefaultScanner)
                        {   
                            _scannerComboBox.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SelectedItem as string yields null when no scanner is selected. The decimal values are
        /// truncated by the casts. Both spinners have a Maximum of 10000, which fits in a short.
        /// </summary>
        private void BtnSaveClick(object sender, EventArgs e)
        {
            _settingsManager.Settings.ScanSettings.DefaultScanner = _scannerComboBox.SelectedItem as string;
            _settingsManager.Settings.ScanSettings.Resolution = (int)_numUpDownDPI.Value;
            _settingsManager.Settings.ScanSettings.Color = (ScanColorSettings)_comboBoxColor.SelectedValue;
            _settingsManager.Settings.ScanSettings.SupportScanRepeater = _chkSupportScanRepeater.Checked;
            _settingsManager.Settings.ScanSettings.UseDocumentFeeder = _chkUseDocumentFeeder.Checked;
            _settingsManager.Settings.ScanSettings.ShowUI = _chkShowUI.Checked;
            _settingsManager.Settings.ScanSettings.ShowIndicator = _chkShowIndicator.Checked;
            _settingsManager.Settings.ScanSettings.UseScannerSettings = _chkUseScannerSettings.Checked;
            _settingsManager.Settings.ScanSettings.SupportLogger = _chkSupportLogger.Checked;
            _settingsManager.Settings.ScanSettings.Brightness = (short)_numUpDownBrightness.Value;
            _settingsManager.Settings.ScanSettings.DirectionDpi = (DirectionDpiSettings) _comboBoxDirectionDPI.SelectedValue;

            // Only a checked button with a non-empty Tag ("en" or "ru") overwrites LanguageCode.
            // Otherwise the stored code is kept.
            var checkedRadioButton = _groupBoxLanguageSwitcher.Controls.OfType<RadioButton>().
                Where((rb) => rb.Checked).
                FirstOrDefault();

            if (checkedRadioButton != null && !string.IsNullOrEmpty(checkedRadioButton.Tag as string))
            {
                _settingsManager.Settings.LanguageCode = checkedRadioButton.Tag as string;
            }

            _settingsManager.SaveSettingToFile();

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Runs while _settingsLoaded is false, so the change events raised by these assignments do
        /// not enable Save. Setting a NumericUpDown Value outside its Minimum–Maximum range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void FillFormFromSettings()
        {
            BindScannerListComboBox();
            _numUpDownDPI.Value = _settingsManager.Settings.ScanSettings.Resolution;
            _comboBoxColor.SelectedValue = _settingsManager.Settings.ScanSettings.Color;
            _chkSupportScanRepeater.Checked = _settingsManager.Settings.ScanSettings.SupportScanRepeater;
            _chkUseDocumentFeeder.Checked = _settingsManager.Settings.ScanSettings.UseDocumentFeeder;
            _chkShowUI.Checked = _settingsManager.Settings.ScanSettings.ShowUI;
            _chkShowIndicator.Checked = _settingsManager.Settings.ScanSettings.ShowIndicator;
            _chkUseScannerSettings.Checked = _settingsManager.Settings.ScanSettings.UseScannerSettings;
            _chkSupportLogger.Checked = _settingsManager.Settings.ScanSettings.SupportLogger;
            _numUpDownBrightness.Value = _settingsManager.Settings.ScanSettings.Brightness;
            _comboBoxDirectionDPI.SelectedValue = _settingsManager.Settings.ScanSettings.DirectionDpi;

            CheckCurrectLanguage();
        }

        /// <summary>
        /// Compares Tags case-insensitively with the UI culture's two-letter code. For example,
        /// culture "ru-RU" gives "ru" and checks the Russian button. If no Tag matches, no button
        /// is checked. Because the flag is still false here, checking a button does not call
        /// ChangeCulture.
        /// </summary>
        private void CheckCurrectLanguage()
        {
            var curCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            var checkedRadioButton = _groupBoxLanguageSwitcher.Controls.OfType<RadioButton>().
                Where((rb) => !string.IsNullOrEmpty(rb.Tag as string) && (rb.Tag as string).ToLower() == curCulture.TwoLetterISOLanguageName.ToLower()).
                FirstOrDefault();

            if (checkedRadioButton != null)
            {
                checkedRadioButton.Checked = true;
            }
        }

        /// <summary>
        /// Order matters. Filling before setting the flag keeps Save disabled, and subscribing last
        /// keeps culture events from rebinding the combos mid-fill.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            FillFormFromSettings();
            _settingsLoaded = true;
            CultureManager.Instance.CultureChanged += CultureChanged;
        }

        private void BtnCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// CheckedChanged fires both for the button being unchecked and for the one being checked.
        /// The Checked test lets only the newly checked button call ChangeCulture, so it runs once
        /// per switch.
        /// </summary>
        private void _radioBtnLang_CheckedChanged(object sender, EventArgs e)
        {
            if (!_settingsLoaded)
            {
                return;
            }

            var radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Checked)
            {
                CultureManager.Instance.ChangeCulture(radioButton.Tag as string);
            }
        }

        #endregion

        private void _radioBtnRussianLang_CheckedChanged(object sender, EventArgs e)
        {
            _radioBtnLang_CheckedChanged(sender, e);
        }

        private void _radioBtnEnglishLang_CheckedChanged(object sender, EventArgs e)
        {
            _radioBtnLang_CheckedChanged(sender, e);
        }

    }
}

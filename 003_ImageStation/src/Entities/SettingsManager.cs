/*
 * Loads the application's Settings object from the stored user settings in
 * Properties.Settings.Default on first access and writes it back with SaveSettingToFile. The
 * Settings getter runs LoadSetting once; if loading throws, the getter builds default values
 * instead, so callers always get an object with ScanSettings and ProcessingSettings present. Load
 * and save copy the same fields one by one between the two stores. Errors in either direction are
 * shown as a message box owned by the window passed to the constructor and are not rethrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ImageProcessing;
using ImageStation.Enums;
using ImageStation.Properties;

namespace ImageStation.Entities
{
    internal class SettingsManager
    {
        public bool IsChanged;
        /// <summary>
        /// Null until the Settings getter first runs; LoadSetting also resets it to null when
        /// loading fails, which tells the getter to build defaults.
        /// </summary>
        private Settings _settings;
        /// <summary>
        /// Parent window for the load and save error message boxes.
        /// </summary>
        private readonly IWin32Window _owner;

        public SettingsManager(IWin32Window owner)
        {
            _owner = owner;
        }

        public Settings Settings
        {
            get
            {
                // Only the first read loads anything; later reads return the cached object, so
                // changes made through it persist until SaveSettingToFile.
                if (_settings == null)
                {
                    LoadSetting();
                    // Null here only when LoadSetting caught an exception and discarded what it
                    // had read; the getter then starts over from a 75x75 thumbnail size.
                    if (_settings == null)
                    {
                        _settings = new Settings {TrumbnailSize = new Size(75, 75)};
                    }
                    // LoadSetting always creates ScanSettings and ProcessingSettings before
                    // reading, so this and the next block fill in defaults only on the failed-load
                    // path.
                    if (_settings.ScanSettings == null)
                    {
                        _settings.ScanSettings = new ScanOptions
                        {
                            ShowIndicator = true,
                            ShowUI = false,
                            SupportLogger = false,
                            SupportWrapperInWIA = true,
                            UseDocumentFeeder = true,
                            Color = ScanColorSettings.Color,
                            Resolution = 300
                        };
                    }
                    if (_settings.ProcessingSettings == null)
                    {
                        _settings.ProcessingSettings = new ProcessingSettings
                        {
                            C = 1,
                            Hamma = 1,
                            ColorWhiteMin = 0x87,
                            ColorWhiteMax = 0xff
                        };
                    }
                }
                return _settings;
            }
        }

        /// <summary>
        /// Reads and writes the stored flag directly with no caching; a new value is written to
        /// disk only when Properties.Settings.Default.Save runs, as in SaveSettingToFile.
        /// </summary>
        public bool IsFirsrRun
        {
            get { return Properties.Settings.Default.IsFirstRun; }
            set { Properties.Settings.Default.IsFirstRun = value; }
        }

        /// <summary>
        /// LoadSetting sets this to true when a default scanner name was stored; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool CanValidateDefaultScan { get; set; }

        /// <summary>
        /// Copies each stored value into a new Settings object; if any read throws, the remaining
        /// fields are skipped and the whole object is discarded.
        /// </summary>
        private void LoadSetting()
        {
            // The sub-objects are created first so the assignments below have targets, and so a
            // successful load never hits the getter's fallback defaults.
            _settings = new Settings
            {
                ProcessingSettings = new ProcessingSettings(),
                ScanSettings = new ScanOptions()
            };
            try
            {
                if (Properties.Settings.Default.IsFirstRun)
                {
                    // On a first run, Upgrade asks the settings provider to carry forward user
                    // values stored for an earlier application version before they are read below.
                    Properties.Settings.Default.Upgrade();
                }
                _settings.IgnoreVersion = Properties.Settings.Default.IgnoreVersion;
                _settings.SplitterDistance = Properties.Settings.Default.SplitterDistance;
                _settings.TrumbnailSize = Properties.Settings.Default.TrumbnailSize;
                _settings.FolderDialogLastSelectedPath = Properties.Settings.Default.FolderDialogLastSelectedPath;
                _settings.LanguageCode = Properties.Settings.Default.Language;

                _settings.ProcessingSettings.C = Properties.Settings.Default.FactorC;
                _settings.ProcessingSettings.Hamma = Properties.Settings.Default.FactorHamma;
                _settings.ProcessingSettings.ColorWhiteMin = Properties.Settings.Default.ColorWhiteMin;
                _settings.ProcessingSettings.ColorWhiteMax = Properties.Settings.Default.ColorWhiteMax;
                _settings.ProcessingSettings.ColorFilterRedMin = Properties.Settings.Default.ColorFilterREDMin;
                _settings.ProcessingSettings.ColorFilterRedMax = Properties.Settings.Default.ColorFilterREDMax;
                _settings.ProcessingSettings.ColorFilterGreenMin = Properties.Settings.Default.ColorFilterGREENMin;
                _settings.ProcessingSettings.ColorFilterGreenMax = Properties.Settings.Default.ColorFilterGREENMax;
                _settings.ProcessingSettings.ColorFilterBlueMin = Properties.Settings.Default.ColorFilterBLUEMin;
                _settings.ProcessingSettings.ColorFilterBlueMax = Properties.Settings.Default.ColorFilterBLUEMax;

                _settings.ScanSettings.Brightness = Properties.Settings.Default.Brightness;
                _settings.ScanSettings.Color = Properties.Settings.Default.Color;
                _settings.ScanSettings.DefaultScanner = Properties.Settings.Default.DefaultScanner;
                _settings.ScanSettings.DirectionDpi = Properties.Settings.Default.DirectionDpi;
                _settings.ScanSettings.Resolution = Properties.Settings.Default.Resolution;
                _settings.ScanSettings.ShowIndicator = Properties.Settings.Default.ShowIndicator;
                _settings.ScanSettings.ShowUI = Properties.Settings.Default.ShowUI;
                _settings.ScanSettings.SupportLogger = Properties.Settings.Default.SupportLogger;
            
                _settings.ScanSettings.SupportScanRepeater = Properties.Settings.Default.SupportScanRepeater;
                _settings.ScanSettings.UseDocumentFeeder = Properties.Settings.Default.UseDocumentFeeder;
                _settings.ScanSettings.UseScannerSettings = Properties.Settings.Default.UseScannerSettings;
                // Example: a stored name of null or "" leaves CanValidateDefaultScan unchanged,
                // while any non-empty name turns it on.
                if (!string.IsNullOrEmpty(_settings.ScanSettings.DefaultScanner))
                {
                    CanValidateDefaultScan = true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(_owner, Resources.LoadingSettingsError + "\r\n" + e.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Dropping the partly filled object makes the Settings getter replace it with the
                // built-in defaults.
                _settings = null;
            }
        }

        /// <summary>
        /// Writes every field back in the same mapping that LoadSetting reads, then saves the
        /// stored settings in one call.
        /// </summary>
        public void SaveSettingToFile()
        {
            // Reading Settings here triggers the lazy load, so saving before any other access
            // writes back the loaded or default values.
            if (Settings == null) return;
            try
            {
                Properties.Settings.Default.IgnoreVersion = Settings.IgnoreVersion;
                Properties.Settings.Default.SplitterDistance = Settings.SplitterDistance;
                Properties.Settings.Default.TrumbnailSize = Settings.TrumbnailSize;
                Properties.Settings.Default.FolderDialogLastSelectedPath = Settings.FolderDialogLastSelectedPath;
                Properties.Settings.Default.Language = Settings.LanguageCode;

                Properties.Settings.Default.FactorC = Settings.ProcessingSettings.C;
                Properties.Settings.Default.FactorHamma = Settings.ProcessingSettings.Hamma;
                Properties.Settings.Default.ColorWhiteMin = Settings.ProcessingSettings.ColorWhiteMin;
                Properties.Settings.Default.ColorWhiteMax = Settings.ProcessingSettings.ColorWhiteMax;
                Properties.Settings.Default.ColorFilterREDMin = _settings.ProcessingSettings.ColorFilterRedMin;
                Properties.Settings.Default.ColorFilterREDMax = _settings.ProcessingSettings.ColorFilterRedMax;
                Properties.Settings.Default.ColorFilterGREENMin = _settings.ProcessingSettings.ColorFilterGreenMin;
                Properties.Settings.Default.ColorFilterGREENMax = _settings.ProcessingSettings.ColorFilterGreenMax;
                Properties.Settings.Default.ColorFilterBLUEMin = _settings.ProcessingSettings.ColorFilterBlueMin;
                Properties.Settings.Default.ColorFilterBLUEMax = _settings.ProcessingSettings.ColorFilterBlueMax;

                Properties.Settings.Default.Brightness = Settings.ScanSettings.Brightness;
                Properties.Settings.Default.Color = Settings.ScanSettings.Color;
                Properties.Settings.Default.DefaultScanner = Settings.ScanSettings.DefaultScanner;
                Properties.Settings.Default.DirectionDpi = Settings.ScanSettings.DirectionDpi;
                Properties.Settings.Default.Resolution = Settings.ScanSettings.Resolution;
                Properties.Settings.Default.ShowIndicator = Settings.ScanSettings.ShowIndicator;
                Properties.Settings.Default.ShowUI = Settings.ScanSettings.ShowUI;
                Properties.Settings.Default.SupportLogger = _settings.ScanSettings.SupportLogger;
                
                Properties.Settings.Default.SupportScanRepeater = _settings.ScanSettings.SupportScanRepeater;
                Properties.Settings.Default.UseDocumentFeeder = _settings.ScanSettings.UseDocumentFeeder;
                Properties.Settings.Default.UseScannerSettings = _settings.ScanSettings.UseScannerSettings;
                // Only this call persists the values; if an assignment above throws, Save is
                // skipped, but the values already assigned stay in memory.
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                MessageBox.Show(_owner, Resources.SavingSettingsError + "\n" + e.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}

/*
 * Round-trips the stored application settings and drives the settings form through reflection. The
 * first test fills every setting, saves it through SettingsManager, reloads the stored values and
 * compares XML serializations of the old and new Settings objects. The second test opens
 * SettingsForm under Russian UI culture with two scanner folders, changes its private controls,
 * switches to English, saves, and reads the stored values back. Dispose undoes the changes to
 * stored settings and culture that both tests make.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ImageProcessing;
using ImageStation.Entities;
using ImageStation.Enums;
using Xunit;

namespace ImageStation.Tests
{
    /// <summary>
    /// Хранимые настройки и окно настроек. После каждого теста настройки возвращаются к значениям по
    /// умолчанию, язык интерфейса - к прежнему.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs the class once per test, so this holds the culture that was current
        /// before the test and that Dispose puts back.
        /// </summary>
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;

        public void Dispose()
        {
            Properties.Settings.Default.Reset();
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
        }

        /// <summary>
        /// The XML string covers every property XmlSerializer writes, including the nested
        /// ProcessingSettings and ScanSettings. A single Assert.Equal therefore compares them all
        /// without relying on Equals overrides.
        /// </summary>
        private static string Xml(Settings settings)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(Settings)).Serialize(writer, settings);
            return writer.ToString();
        }

        /// <summary>
        /// Каждое значение отличается от значения по умолчанию, а Reload перечитывает сохраненный файл.
        /// </summary>
        [Fact]
        public void SettingsManagerKeepsEverySettingAcrossSave()
        {
            var manager = new SettingsManager(null);
            var settings = manager.Settings;
            settings.IgnoreVersion = "9.9";
            settings.SplitterDistance = 123;
            settings.TrumbnailSize = new Size(90, 60);
            settings.FolderDialogLastSelectedPath = "/tmp/photos";
            settings.LanguageCode = "en";
            settings.ProcessingSettings = new ProcessingSettings
            {
                C = 1.5, Hamma = 0.5, ColorWhiteMin = 100, ColorWhiteMax = 200,
                ColorFilterRedMin = 1, ColorFilterRedMax = 2, ColorFilterGreenMin = 3,
                ColorFilterGreenMax = 4, ColorFilterBlueMin = 5, ColorFilterBlueMax = 6
            };
            settings.ScanSettings = new ScanOptions
            {
                Brightness = 7, Color = ScanColorSettings.Gray, DefaultScanner = "Scanner-A",
                DirectionDpi = DirectionDpiSettings.Down, Resolution = 600, ShowIndicator = false,
                ShowUI = true, SupportLogger = true, SupportScanRepeater = true, UseDocumentFeeder = false,
                UseScannerSettings = true
            };

            manager.SaveSettingToFile();
            // The new SettingsManager on the next line reads the same Default instance, so after
            // Reload the comparison checks stored values rather than ones kept in memory.
            Properties.Settings.Default.Reload();

            Assert.Equal(Xml(settings), Xml(new SettingsManager(null).Settings));
        }

        [Fact]
        public void SettingsFormSavesChoicesAndShowsColorsInChosenLanguage()
        {
            // A fresh GUID-named folder under the temp path keeps repeated or parallel runs from
            // sharing scanner folders.
            var devices = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SettingsTests", Guid.NewGuid().ToString("N"))).FullName;
            Directory.CreateDirectory(Path.Combine(devices, "Scanner-A"));
            Directory.CreateDirectory(Path.Combine(devices, "Scanner-B"));
            // The subfolders are named as the scanners the form is expected to list, and
            // "Scanner-B" is selected from them below.
            Environment.SetEnvironmentVariable("TWAIN_STANDIN_DEVICES", devices);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("ru");

            using (var form = new SettingsForm(new SettingsManager(null)))
            {
                // The controls are private fields, so they are fetched by name through reflection.
                // A mistyped name makes GetField return null, and the test fails with a
                // NullReferenceException.
                T Field<T>(string name) => (T)typeof(SettingsForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                var colors = Field<ComboBox>("_comboBoxColor");
                // This is a delegate rather than a list, so each call rereads the items' display
                // texts after the language switch.
                Func<IEnumerable<string>> colorNames = () => colors.Items.Cast<object>().Select(colors.GetItemText);
                form.Show();
                Assert.Equal(new[] { "Цветной", "Во всех тонах серого", "Монохромный", "В тонах серого с фильтрацией шумов" }, colorNames());

                Field<ComboBox>("_scannerComboBox").SelectedItem = "Scanner-B";
                Field<NumericUpDown>("_numUpDownDPI").Value = 600;
                colors.SelectedValue = ScanColorSettings.BlackAndWhite;
                // Checking the English button is expected to retranslate the color items and keep
                // SelectedValue, which the next two asserts check.
                Field<RadioButton>("_radioBtnEnglishLang").Checked = true;

                Assert.Equal(new[] { "Color", "Grayscale", "Black and white", "Grayscale with noise filtering" }, colorNames());
                Assert.Equal(ScanColorSettings.BlackAndWhite, colors.SelectedValue);
                Field<Button>("btnSave").PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }

            Properties.Settings.Default.Reload();
            var scan = new SettingsManager(null).Settings.ScanSettings;
            Assert.Equal(new object[] { "Scanner-B", 600, ScanColorSettings.BlackAndWhite, "en" },
                new object[] { scan.DefaultScanner, scan.Resolution, scan.Color, Properties.Settings.Default.Language });
            Directory.Delete(devices, true);
        }
    }
}

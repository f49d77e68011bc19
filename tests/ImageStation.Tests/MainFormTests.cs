/*
 * Drives a shown MainForm from each test through its toolbar buttons and checks the image
 * collection, the thumbnail strip, saved files and message texts. Modal windows opened by a click
 * are handled by Answer. A WinForms timer on the UI thread records and dismisses message boxes and
 * hands every other new dialog to the test's callback. That callback fills the dialog in through
 * private fields of the WinForms dialog classes, found by reflection. Pump and WaitFor keep the
 * message loop running between steps, because image loading and scanning finish asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ImageProcessing;
using ImageStation.Entities;
using ImageStation.Properties;
using Xunit;

namespace ImageStation.Tests
{
    /// <summary>
    /// Команды MainForm через кнопки панели в показанном окне. На открытые ими окна отвечает таймер в потоке
    /// окна: сообщения записываются и закрываются, остальные окна передаются тесту.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test writes into its own directory under
        /// MainFormTests in the temp folder; Dispose deletes it with the form.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MainFormTests", Guid.NewGuid().ToString("N"))).FullName;
        private readonly MainForm _form = new MainForm(new SettingsManager(null));

        public MainFormTests()
        {
            // The form is shown before any test step, so its toolbar buttons can be clicked.
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Картинка PNG 200x100 цвета color; draw дорисовывает ее.
        /// </summary>
        private string Png(string name, Color color, Action<Graphics> draw = null)
        {
            var path = Path.Combine(_dir, name + ".png");
            using (var bitmap = new Bitmap(200, 100))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(color);
                    draw?.Invoke(graphics);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Открывает файлы в окне; при selectAll выбирает их все в ленте (иначе выбран первый).
        /// </summary>
        private void Load(bool selectAll, params string[] files)
        {
            // Files are added without the open dialog. The |= only adds selection, so with
            // selectAll false the existing selection is kept.
            _form._imageManager.AddImages(files, false);
            foreach (var item in _form._miniPreView.Items)
                item.Selected |= selectAll;
        }

        private static object Field(object owner, string name, Type type = null)
        {
            // type names the declaring class when the field is inherited, as with FileDialog's
            // combo boxes, because GetField does not return private fields of base classes.
            return (type ?? owner.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Нажимает кнопку панели; answer получает каждое открытое ею окно, кроме сообщений (за окном выбора
        /// файла или принтера - сам диалог). Возвращает тексты показанных сообщений.
        /// </summary>
        private List<string> Click(string button, Action<object> answer = null)
        {
            return Answer(() => _form._toolStrip.Items[button].PerformClick(), answer);
        }

        /// <summary>
        /// Выполняет act, отвечая на открытые окна, как Click.
        /// </summary>
        internal static List<string> Answer(Action act, Action<object> answer = null)
        {
            var messages = new List<string>();
            var seen = new HashSet<Form>();
            // The timer runs on the UI thread, and its ticks still fire while a modal dialog runs
            // its own message loop inside act.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // seen.Add lets each form be handled once although it stays open across
                    // several ticks. Forms that need Invoke belong to another thread and are left
                    // alone.
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired && f.Modal && f.Visible && seen.Add(f)).ToList())
                    {
                        string type = form.GetType().Name;
                        if (type == "MessageBoxForm")
                        {
                            messages.Add((string)Field(form, "msgbox_text"));
                            // Setting DialogResult on a modal form closes it, and No is the reply
                            // given to every message box.
                            form.DialogResult = DialogResult.No;
                        }
                        else if (type != "WaitingDialog")
                            answer(type == "DialogForm" ? Field(form, "owner") : form);
                    }
                };
                timer.Start();
                act();
                // Pump lets the last replies and any reloading of images settle before the timer
                // is disposed.
                Pump();
            }
            return messages;
        }

        /// <summary>
        /// Выбирает в диалоге тип файла (с 1) и файлы.
        /// </summary>
        private static void Choose(object dialog, int filterIndex, params string[] files)
        {
            ((ComboBox)Field(dialog, "fileTypeComboBox", typeof(FileDialog))).SelectedIndex = filterIndex - 1;
            ((ComboBox)Field(dialog, "fileNameComboBox", typeof(FileDialog))).Text = files.Length == 1 ? files[0] : string.Join(" ", files.Select(f => "\"" + f + "\""));
            // filterIndex counts from 1, hence the -1 above. Several files are joined as quoted
            // names, while one file goes in unquoted. Calling the dialog's open/save handler by
            // reflection then acts like pressing its button.
            typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Нажимает кнопки окна по их именам.
        /// </summary>
        private static void Press(object form, params string[] buttons)
        {
            // Pump runs before each click, so an image loaded by the previous button is finished
            // before the next one reads it. Find searches nested controls, and Single fails unless
            // exactly one control has the name.
            foreach (var button in buttons)
            {
                Pump();
                ((Button)((Form)form).Controls.Find(button, true).Single()).PerformClick();
            }
        }

        /// <summary>
        /// Дает окнам догрузить картинки: PictureBox читает файл асинхронно и не принимает новый, пока
        /// не дочитал прежний.
        /// </summary>
        private static void Pump()
        {
            // Ten rounds of 20 ms keep the loop running for about 200 ms.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        internal static void WaitFor(Func<bool> done)
        {
            // Polls up to 600 times at 50 ms, about 30 seconds, then asserts the condition, so a
            // timeout fails the test instead of hanging it.
            for (int i = 0; i < 600 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Цвет точки текущего изображения.
        /// </summary>
        private int Pixel(int x, int y)
        {
            // The image is disposed right after the read. ToArgb gives an int, because Color
            // equality also compares names and Color.Black would not equal a pixel read back.
            using (var image = (Bitmap)_form._imageManager.Current.GetImageForAction())
                return image.GetPixel(x, y).ToArgb();
        }

        [Fact]
        public void OpenFilesFillsStripAndCollection()
        {
            string[] files = { Png("a", Color.Red), Png("b", Color.Blue) };
            // Filter 1 with both paths opens the two files in one dialog.
            Click("_btnOpenFiles", d => Choose(d, 1, files));
            // Thumbnails arrive asynchronously, so the strip is polled before the order is
            // compared.
            WaitFor(() => _form._miniPreView.Items.Count == 2);
            Assert.Equal(files, _form._imageManager.ImageCollection.Select(io => io.FilePath));
            Assert.Equal(files, _form._miniPreView.GetAllImages().Select(io => io.FilePath));
        }

        [Fact]
        public void RotateDeleteMoveAndNextActOnCurrentImage()
        {
            // Черная метка в левом верхнем углу: вправо -> правый верхний, 180 -> левый нижний, влево -> правый нижний
            Load(false, Png("a", Color.White, g => g.FillRectangle(Brushes.Black, 0, 0, 10, 10)), Png("b", Color.Red), Png("c", Color.Blue));
            Func<IEnumerable<string>> order = () => _form._imageManager.ImageCollection.Select(io => io.GetFileName());

            Click("_btnRotateRight");
            Click("_btnRotate180");
            Click("_btnRotateLeft");
            // The three turns add up to 180 degrees, so the 10x10 mark moves to x 190..199, y
            // 90..99 and the size stays 200x100.
            Assert.Equal(Color.Black.ToArgb(), Pixel(195, 95));

            Click("_btnNext");
            // Next moves the selection from a, selected by Load, to b.
            Assert.Equal("b.png", _form._miniPreView.GetSelectedImages().Single().GetFileName());
            Click("_btnMoveBack");
            Assert.Equal(new[] { "b.png", "a.png", "c.png" }, order());
            Click("_btnMoveForward");
            Click("_btnMoveForward");
            // b moves one place back and then two places forward: b,a,c becomes a,b,c and then
            // a,c,b, and the strip must follow the same order.
            Assert.Equal(new[] { "a.png", "c.png", "b.png" }, order());
            Assert.Equal(order(), _form._miniPreView.GetAllImages().Select(io => io.GetFileName()));

            // b is still selected, so it is the image removed.
            Click("_btnDeleteSelected");
            Assert.Equal(new[] { "a.png", "c.png" }, order());
            Click("_btnDeleteAll");
            Assert.Empty(_form._miniPreView.Items);
            Assert.Empty(_form._imageManager.ImageCollection);
            // Deleting everything also clears the preview picture.
            Assert.Null(_form._preView.PictureBox.Image);
        }

        [Fact]
        public void ClosingSavesSplitterAndThumbnailSize()
        {
            // The stored values are first set apart from the ones used below, so the asserts prove
            // that Close wrote them.
            Properties.Settings.Default.SplitterDistance = 100;
            Properties.Settings.Default.TrumbnailSize = new Size(75, 75);
            _form._splitContainer.SplitterDistance = 321;
            _form._miniPreView.ImageSize = new Size(95, 95);
            _form.Close();
            Assert.Equal(321, Properties.Settings.Default.SplitterDistance);
            Assert.Equal(new Size(95, 95), Properties.Settings.Default.TrumbnailSize);
        }

        [Fact]
        public void ScanAddsPagesOfStoredScanner()
        {
            var devices = Directory.CreateDirectory(Path.Combine(_dir, "devices")).FullName;
            foreach (var device in new[] { "Flatbed", "WIA-Flatbed" })
            {
                Directory.CreateDirectory(Path.Combine(devices, device));
                foreach (var page in new[] { "1", "2" })
                    File.Copy(Png(page, Color.Gray), Path.Combine(devices, device, page + ".png"), true);
            }
            // The variable is set for the whole process, so the device folders stay visible to
            // later code here and to any process it starts.
            Environment.SetEnvironmentVariable("TWAIN_STANDIN_DEVICES", devices);
            var options = _form._settingsManager.Settings.ScanSettings;

            options.DefaultScanner = null;
            // Without a default scanner the click only shows the ScannerNotChosen message.
            Assert.Equal(new[] { Resources.ScannerNotChosen }, Click("_btnScan"));

            options.DefaultScanner = "Flatbed";
            Click("_btnScan");
            WaitFor(() => _form._imageManager.ImageCollection.Count == 2);

            // Через TwainWrapper.exe
            options.DefaultScanner = "WIA-Flatbed";
            options.SupportWrapperInWIA = true;
            // The wrapper path shows no message and adds the two WIA-Flatbed pages to the two
            // already loaded, in both the collection and the strip.
            Assert.Empty(Click("_btnScan"));
            WaitFor(() => _form._imageManager.ImageCollection.Count == 4);
            Assert.Equal(4, _form._miniPreView.Items.Count);
        }

        [Fact]
        public void SaveAllWritesMultipagePdf()
        {
            // PNG с палитрой в 2 бита (PDFsharp сам такие не читает)
            var palette = Path.Combine(_dir, "palette.png");
            File.WriteAllBytes(palette, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACgAAAAUAgMAAACCKJcoAAAACVBMVEX/////AAAAAP+3l+0cAAAAGElEQVQI12NgwApYQ0MYGFatWkFDJu0BAOIOF/tR0CTbAAAAAElFTkSuQmCC"));
            Load(false, Png("a", Color.Red), palette);
            var pdf = Path.Combine(_dir, "all.pdf");
            // The fifth file-type entry of the save dialog is chosen, with a path ending in .pdf.
            Click("_btnSaveAll", d => Choose(d, 5, pdf));
            // One page per image is expected, the palette image included.
            Assert.Equal(2, PDF2ImageHelper.GetPageCount(pdf));
        }

        [Fact]
        public void BookletFromLoadedImages()
        {
            var pdf = Path.Combine(_dir, "booklet.pdf");
            // One callback serves both windows the button can open. The booklet settings form is
            // accepted, and any other window is taken as the file dialog and given the target
            // path.
            Action<object> answer = d =>
            {
                if (d is BookletSettingsForm form)
                    form.AcceptButton.PerformClick();
                else
                    Choose(d, 1, pdf);
            };
            // With nothing loaded the click only shows BookletImagesNotUploaded, and answer is not
            // called.
            Assert.Equal(new[] { Resources.BookletImagesNotUploaded }, Click("_btnBooklet", answer));

            Load(false, Png("a", Color.Red), Png("b", Color.Blue));
            Click("_btnBooklet", answer);
            // Two loaded images give a two-page booklet PDF.
            Assert.Equal(2, PDF2ImageHelper.GetPageCount(pdf));
        }

        [Fact]
        public void PrintTwoImagesGivesTwoPages()
        {
            Load(false, Png("a", Color.Red), Png("b", Color.Blue));
            // The print dialog is confirmed through its accept_button field, and each loaded image
            // is one printed page.
            Assert.Equal(2, CoreEngineTests.PrintedPages(() => Click("_btnPrint", d => ((Button)Field(d, "accept_button")).PerformClick())));
        }

        [Fact]
        public void ImageProcessingSavesResultIntoImage()
        {
            Load(false, Png("a", Color.FromArgb(100, 49, 0)));
            var settings = _form._settingsManager.Settings.ProcessingSettings;
            settings.C = 16;
            settings.Hamma = 0.5;
            settings.ColorWhiteMin = 135;
            settings.ColorWhiteMax = 255;

            // Reset возвращает исходное изображение, затем гамма: 16 * v^0.5
            Click("_btnImageProcessing", f => Press(f, "btnProcess", "buttonReset", "btnHammaCorrection", "_saveButton"));
            Assert.Equal(Color.FromArgb(160, 112, 0).ToArgb(), Pixel(100, 50));

            // Серый 0.30R + 0.59G + 0.11B = 114 вне 135..255 -> черный
            Click("_btnImageProcessing", f => Press(f, "btnProcess", "_saveButton"));
            Assert.Equal(Color.Black.ToArgb(), Pixel(100, 50));
        }

        [Fact]
        public void BlankPageCheckTellsWhitePageFromText()
        {
            // Both pages are selected so both are checked; the text page is white apart from the
            // drawn word.
            Load(true, Png("white", Color.White), Png("text", Color.White, g => g.DrawString("Текст", new Font(FontFamily.GenericSansSerif, 24), Brushes.Black, 40, 30)));
            // All verdicts come in one message box, with one entry per file and the processed
            // count 2.
            var message = Click("_btnBlankPageCheck").Single();
            Assert.Contains("white.png - " + Resources.BlankPage, message);
            Assert.Contains("text.png - " + Resources.NotBlankPage, message);
            Assert.Contains(Resources.ProcessedFilesCountMessage + 2, message);
        }

        [Fact]
        public void BarcodeSearchFindsCode39()
        {
            var code = Path.Combine(_dir, "code.png");
            // The barcode is drawn by the library test helper and saved as PNG, since the form
            // works on files.
            using (var bitmap = ImageProcessingTests.DrawCode39("A12", PixelFormat.Format24bppRgb))
                bitmap.Save(code, ImageFormat.Png);
            Load(true, code, Png("white", Color.White));
            // Both pages are reported in one message: the decoded text for the barcode,
            // NotRecognized for the blank page.
            var message = Click("_btnBarcodeSearch").Single();
            Assert.Contains("code.png: A12", message);
            Assert.Contains("white.png: " + Resources.NotRecognized, message);
        }

        [Fact]
        public void UnactivatedTitleSaysDemoAndMalformedKeyKeepsIt()
        {
            // Initialize is called first, so IsActivated and the title reflect the activation
            // check.
            _form.Initialize();
            Assert.False(_form._imageManager.IsActivated);
            Assert.EndsWith(Resources.Demo, _form.Text);

            // The activation form is answered by typing a key into its single text box and
            // pressing its accept button; the refusal comes back as a message box.
            var messages = Click("_btnActivation", f =>
            {
                ((Form)f).Controls.OfType<TextBox>().Single().Text = "ABC-123";
                ((Form)f).AcceptButton.PerformClick();
            });
            Assert.Contains("El número de serie que está utilizando no es válido.", messages.Single());
            Assert.False(_form._imageManager.IsActivated);
            Assert.EndsWith(Resources.Demo, _form.Text);
        }
    }
}

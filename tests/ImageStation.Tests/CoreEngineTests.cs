/*
 * Tests CoreEngine against real files written to a per-test temporary folder: ImageObject reading
 * pictures, TIFF and PDF pages, ImageObjectManager adding, navigating, reordering, saving,
 * booklets and printing, the base collection's events, scanning and the waiting dialog. Picture,
 * Pictures and Pdf write inputs, and Pages reads results back as a count of loadable pages.
 * Pictures differ only in width (10, 20, 30…), so after a reorder or a scan the widths show which
 * picture went where. Printing is checked by counting the PDF pages the CUPS-PDF printer writes
 * (PrintedPages), a helper BarcodeLabelTests also uses. Several tests expect saving or printing
 * five pictures to throw and to stop after three.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CoreEngine;
using CoreEngine.ImageControls;
using CoreEngine.Print;
using CoreEngine.Scan;
using CoreEngine.Validator;
using ImageControls.WinForms;
using ImageProcessing;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;
using SaveType = CoreEngine.ImageObjectManager.ImageTypeSettings;

namespace ImageStation.Tests
{
    /// <summary>
    /// Тесты печати всех классов ждут свой PDF от одного принтера CUPS-PDF, поэтому идут в одной коллекции.
    /// </summary>
    [Collection("Printer")]
    public class CoreEngineTests
    {
        /// <summary>
        /// xunit creates a new instance for each test, so each test gets its own fresh folder under
        /// the temp path.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CoreEngineTests", Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Белая картинка PNG.
        /// </summary>
        private ImageObject Picture(int width, int height)
        {
            // A random name lets repeated calls in one test coexist without overwriting each
            // other.
            var path = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(width, height))
            {
                // A new Bitmap starts fully transparent; clearing it makes the saved PNG opaque
                // white.
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.White);
                bitmap.Save(path, ImageFormat.Png);
            }
            return new ImageObject(path);
        }

        /// <summary>
        /// Картинки шириной 10, 20, 30...
        /// </summary>
        private List<ImageObject> Pictures(int count)
        {
            // Picture i is 10*i pixels wide and 10 high, so Pictures(3) gives widths 10, 20, 30.
            return Enumerable.Range(1, count).Select(i => Picture(10 * i, 10)).ToList();
        }

        /// <summary>
        /// PDF с пустыми страницами заданных размеров (в пунктах).
        /// </summary>
        private string Pdf(params Size[] pages)
        {
            // Page sizes go through XUnit.FromPoint, so each Size is in PDF points (72 per inch),
            // not pixels.
            var path = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".pdf");
            using (var document = new PdfDocument())
            {
                foreach (var size in pages)
                {
                    var page = document.AddPage();
                    page.Width = XUnit.FromPoint(size.Width);
                    page.Height = XUnit.FromPoint(size.Height);
                }
                document.Save(path);
            }
            return path;
        }

        /// <summary>
        /// Число читаемых страниц файла: картинка - одна, PDF и TIFF - по страницам.
        /// </summary>
        private static int Pages(string path)
        {
            var io = new ImageObject(path);
            // A picture counts as one page; any other file is split with GetInnerPages(true), and
            // only pages whose Image loads are counted. A three-page TIFF gives 3.
            return (io.IsImage() ? new List<ImageObject> { io } : io.GetInnerPages(true)).Count(p => p.Image != null);
        }

        [Fact]
        public void DocumentsBecomePages()
        {
            var tiff = Path.Combine(_dir, "three.tiff");
            var pictures = Pictures(3);
            // SaveToTiff writes three pages, asking the delegate for the bitmap of each index
            // 0..2.
            ImageSaveHelper.SaveToTiff(3, tiff, i => (Bitmap)pictures[i].Image);
            // Page widths 10, 20, 30 in that order show that the TIFF keeps both pages and page
            // order.
            Assert.Equal(new[] { 10, 20, 30 }, new ImageObject(tiff).GetInnerPages(true).Select(p => p.Image.Width));
            // Страницы 5 в файле нет: данных тоже нет, без исключения
            Assert.Null(new ImageObject(tiff) { PageIndex = 5 }.Data);

            // 72 и 144 пункта при 150 dpi (настройки программы в других тестах меняют это разрешение)
            ImageObject.DefaultPdfDpi = 150;
            // Converting at 150 dpi: 72 pt is one inch, so 150 px; 144 pt is two inches, so 300
            // px. That gives widths 150 and 300 for the two pages.
            var pdf = Pdf(new Size(72, 144), new Size(144, 72));
            Assert.Equal(new[] { 150, 300 }, new ImageObject(pdf).GetInnerPages(true).Select(p => p.Image.Width));

            var jpeg = Path.Combine(_dir, "a.jpg");
            pictures[0].Image.Save(jpeg, ImageFormat.Jpeg);
            // Both a JPEG on disk and one of the generated PNGs must be recognised as images.
            Assert.True(new ImageObject(jpeg).IsImage());
            Assert.True(pictures[0].IsImage());

            var text = Path.Combine(_dir, "a.txt");
            File.WriteAllText(text, "text");
            var unknown = new ImageObject(text);
            // A text file is typed Unknown, yet its Image is still not null.
            Assert.Equal(FileType.Unknown, unknown.GetFileType().FileType);
            Assert.NotNull(unknown.Image);
        }

        /// <summary>
        /// Предпросмотр, запоминающий показанное изображение.
        /// </summary>
        private class Preview : IPreViewControl
        {
            /// <summary>
            /// Records the last ImageObject the manager sent to the preview; the other members are
            /// only there to satisfy IPreViewControl.
            /// </summary>
            public ImageObject Shown;
            public void SetImage(ImageObject imgObj) { Shown = imgObj; }
            public ImageObjectManager ImageManager { get; set; }
            public void ReloadCurrentImage() { }
            public bool ShowWaitingImage { get; set; }
        }

        [Fact]
        public void AddingWithoutStripRaisesEventsAndMakesFirstPageCurrent()
        {
            var manager = new ImageObjectManager();
            var added = new List<ImageObject>();
            // Every object the manager reports as added is collected, in order.
            manager.OnImageAddEvent += added.Add;
            // Two PDF pages plus one picture make three entries.
            manager.AddImages(new[] { Pdf(new Size(72, 72), new Size(72, 72)), Picture(10, 10).FilePath }, false);

            // Заглушка ожидания тоже добавляется, а затем убирается
            Assert.Equal(3, manager.ImageCollection.Count);
            // Skip(1) drops the first event, the waiting placeholder; the remaining events must
            // equal the final collection in order, so added holds exactly four entries.
            Assert.Equal(manager.ImageCollection, added.Skip(1));
            Assert.Same(manager.ImageCollection[0], manager.Current);
        }

        private class Item : BaseObject { }

        private class Items : BaseObjectCollection<Item> { }

        [Fact]
        public void BaseCollectionKeepsParentsWhenItemsMove()
        {
            // Four items: the first three go in before the handler is attached, so AddRange raises
            // nothing that is recorded.
            var all = Enumerable.Range(0, 4).Select(i => new Item()).ToArray();
            var items = new Items();
            items.AddRange(all.Take(3).ToArray());
            var changes = new List<System.ComponentModel.ListChangedType>();
            items.ListChanged += (s, e) => changes.Add(e.ListChangedType);

            // Trace: [0,1,2] becomes [0,3,1,2] after Insert, then [2,3,1,0] after Swap(0,3).
            // Insert reports ItemAdded, and Swap reports two ItemChanged followed by ItemMoved.
            // Every item, the inserted and the swapped ones too, must still point to the
            // collection as Parent.
            items.Insert(1, all[3]);
            items.Swap(0, 3);
            Assert.Equal(new[] { all[2], all[3], all[1], all[0] }, items);
            Assert.All(all, item => Assert.Same(items, item.Parent));
            Assert.Equal(new[] { "ItemAdded", "ItemChanged", "ItemChanged", "ItemMoved" }, changes.Select(c => c.ToString()));
        }

        [Fact]
        public void NavigateAndReorder()
        {
            // Manager, strip and preview are joined by ControlsManager, so navigation must also
            // move the strip selection and the image shown in the preview.
            var strip = new MiniPreViewControl();
            var preview = new Preview();
            var manager = new ImageObjectManager(new ControlsManager(strip, preview));
            manager.AddImages(Pictures(4).Select(io => io.FilePath).ToArray(), false);
            Func<IEnumerable<int>> widths = () => manager.ImageCollection.Select(io => io.Image.Width);

            // Widths start as [10,20,30,40]. ToNext makes the 20-wide picture current, and both
            // the strip selection and the preview must follow it.
            Assert.True(manager.IsFirst());
            Assert.True(manager.ToNext());
            Assert.Same(manager.Current, strip.GetSelectedImages().Single());
            Assert.Same(manager.Current, preview.Shown);

            // MoveBackCurrentImage moves the current 20 to the front, giving [20,10,30,40]; it is
            // now first, so ToPrevious has nowhere to go and returns false.
            Assert.True(manager.MoveBackCurrentImage());
            Assert.Equal(new[] { 20, 10, 30, 40 }, widths());
            Assert.False(manager.ToPrevious());

            // MoveForwardCurrentDocument moves 20 back to second place ([10,20,30,40]).
            // MoveCurrentImageToPosition(3) then puts it last, giving [10,30,40,20]. The strip
            // must list the same order, and ToPrevious then reaches 40.
            Assert.True(manager.MoveForwardCurrentDocument());
            Assert.True(manager.MoveCurrentImageToPosition(3));
            Assert.Equal(new[] { 10, 30, 40, 20 }, widths());
            Assert.True(manager.IsLast());
            Assert.Equal(manager.ImageCollection, strip.GetAllImages());

            Assert.True(manager.ToPrevious());
            Assert.Equal(40, manager.Current.Image.Width);
        }

        /// <summary>
        /// Сканирование через TwainWrapper.exe (устройство с "WIA-" в имени), как у COM-хоста. Обработчик
        /// последней страницы занят, и TwainWrapper завершается раньше, чем Scanner заканчивает сканирование.
        /// </summary>
        [Fact]
        public void ScanThroughTwainWrapperEndsWithEveryPage()
        {
            // Three pictures are copied into a device folder named WIA-Flatbed as 0.png, 1.png and
            // 2.png, and the environment variable points at that folder's parent. The scan is
            // expected to return them as pages of width 10, 20, 30.
            var device = Directory.CreateDirectory(Path.Combine(_dir, "devices", "WIA-Flatbed")).FullName;
            var pictures = Pictures(3);
            for (var i = 0; i < 3; i++)
                File.Copy(pictures[i].FilePath, Path.Combine(device, i + ".png"));
            Environment.SetEnvironmentVariable("TWAIN_STANDIN_DEVICES", Path.GetDirectoryName(device));

            string[] files = null;
            using (var scanner = new Scanner())
            {
                // Only the handler for page index 2, the third page, sleeps for 2 seconds; the
                // test still expects all three pages in the final list.
                scanner.PostTransfer += (file, error, page) => Thread.Sleep(page == 2 ? 2000 : 0);
                // The completion event delivers the list of scanned files; a non-null files value
                // is what WaitFor waits on.
                scanner.PostAllTransfers += (all, error) => files = all;
                scanner.SetScanner("WIA-Flatbed");
                // Answer returns what it collected while the scan ran, and it must be empty: no
                // message appears during a normal scan.
                Assert.Empty(MainFormTests.Answer(() =>
                {
                    scanner.Scan();
                    MainFormTests.WaitFor(() => files != null);
                }));
                // After the scan, WaitingHelper must no longer report a running wait.
                Assert.False(WaitingHelper.IsWaiting);
                Assert.Equal(new[] { 10, 20, 30 }, files.Select(file => Image.FromFile(file).Width));

                // Второе сканирование сообщает только свои страницы
                files = null;
                MainFormTests.Answer(() =>
                {
                    scanner.Scan();
                    MainFormTests.WaitFor(() => files != null);
                });
            }
            // Because files was reset before the second scan, three widths here rather than six
            // show that the second report holds only that scan's pages.
            Assert.Equal(new[] { 10, 20, 30 }, files.Select(file => Image.FromFile(file).Width));
        }

        /// <summary>
        /// Окно ожидания в потоке задачи закрывают во время работы: вопрос об отмене задается при
        /// следующем сообщении задачи (ответ - нет), и задача доходит до конца. Зависшее закрытие
        /// через 20 с отпускает таймер.
        /// </summary>
        [Fact]
        public void ClosingSameThreadWaitAsksAndGoesOn()
        {
            // Flags that reach the private static _waitingDlg of WaitingHelper and the private
            // instance _cancelEvent of the dialog.
            var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
            int steps = 0;
            bool hung = false;
            var started = DateTime.Now;
            // A WinForms timer ticks on the UI thread's message loop every 500 ms while the wait
            // runs.
            using (var watchdog = new System.Windows.Forms.Timer { Interval = 500 })
            {
                watchdog.Tick += (s, e) =>
                {
                    var dialog = typeof(WaitingHelper).GetField("_waitingDlg", flags).GetValue(null);
                    // If the dialog is still open 20 seconds after the start, the timer sets its
                    // cancel flag to release the wait and marks hung; the test then fails on hung.
                    if (dialog != null && DateTime.Now - started > TimeSpan.FromSeconds(20))
                    {
                        hung = true;
                        dialog.GetType().GetField("_cancelEvent", flags).SetValue(dialog, true);
                    }
                };
                watchdog.Start();
                // The task reads the open dialog and queues Close with BeginInvoke, so the close
                // happens while the loop below is still sending text.
                var messages = MainFormTests.Answer(() => WaitingHelper.Wait(null, "test", -1, true, true, new RuningObjectReflection(new Action(() =>
                {
                    var dialog = (System.Windows.Forms.Form)typeof(WaitingHelper).GetField("_waitingDlg", flags).GetValue(null);
                    dialog.BeginInvoke((Action)dialog.Close);
                    for (; steps < 5; steps++)
                        WaitingHelper.SetText("step " + steps);
                })), false));
                // The only message must be the cancel question; since the answer is no, the loop
                // goes on and steps reaches 5.
                Assert.Single(messages);
            }
            Assert.False(hung);
            Assert.Equal(5, steps);
        }

        [Fact]
        public void RotateRightTurnsPicture()
        {
            // Rotating a 40x20 picture right must give 20x40. Data returns the encoded image,
            // which is decoded here to read its size.
            var io = Picture(40, 20);
            io.RotateRight();
            using (var turned = Image.FromStream(new MemoryStream(io.Data)))
                Assert.Equal(new Size(20, 40), turned.Size);
        }

        [Fact]
        public void SaveImagesOfEachTypeStopsAtDemoLimit()
        {
            var manager = new ImageObjectManager();
            var folder = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;
            // Five save types are tried. The three single-page types write one numbered file per
            // image (for example Jpeg_1.jpg), while the two multipage types write the one given
            // path.
            foreach (var (type, extension) in new[] { (SaveType.Jpeg, "jpg"), (SaveType.Tiff, "tiff"), (SaveType.Pdf, "pdf"), (SaveType.MultipageTiff, "tiff"), (SaveType.MultipagePdf, "pdf") })
            {
                var path = Path.Combine(folder, type + "." + extension);
                var images = Pictures(5);
                // Assert.Throws requires the exception to be exactly Exception, not a subclass.
                Assert.Throws<Exception>(() => manager.SaveImages(images, type, path));

                // SaveImages shrinks the passed list from five pictures to three.
                Assert.Equal(3, images.Count);
                var multipage = type == SaveType.MultipageTiff || type == SaveType.MultipagePdf;
                var expected = multipage ? new[] { path } : new[] { 1, 2, 3 }.Select(i => Path.Combine(folder, type + "_" + i + "." + extension)).ToArray();
                // Files are matched by the type-name prefix and sorted so the comparison does not
                // depend on directory order. A single-page type yields Type_1, Type_2 and Type_3.
                Assert.Equal(expected, Directory.GetFiles(folder, type + "*").OrderBy(f => f));
                // Each numbered file holds one page, and a multipage file holds all three.
                Assert.Equal(multipage ? new[] { 3 } : new[] { 1, 1, 1 }, expected.Select(Pages));
            }
        }

        [Fact]
        public void BookletsHoldFourPagesPerSheet()
        {
            var manager = new ImageObjectManager();
            var fromImages = Path.Combine(_dir, "images.pdf");
            // Three pictures give a two-page PDF and five PDF pages give four. Both fit four pages
            // per sheet printed on two sides: one sheet for 3, two sheets for 5.
            manager.CreateBookletFromImages(10, 10, Pictures(3), fromImages);
            Assert.Equal(2, Pages(fromImages));

            var fromFile = Path.Combine(_dir, "file.pdf");
            manager.CreateBookletFromFile(10, 10, Pdf(Enumerable.Repeat(new Size(72, 144), 5).ToArray()), fromFile);
            Assert.Equal(4, Pages(fromFile));
        }

        /// <summary>
        /// Страницы PDF, которые виртуальный принтер CUPS-PDF (принтер по умолчанию) пишет в ~/PDF,
        /// по одному на задание.
        /// </summary>
        internal static int PrintedPages(Action print, int jobs = 1)
        {
            // CUPS-PDF writes each finished job as a PDF into ~/PDF; files already present are
            // remembered so that only new ones are counted.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            print();
            // Polls every 500 ms for up to 60 seconds, 120 times. It returns once the number of
            // new files equals jobs and their total size is the same on two polls in a row. The
            // left operand of == reads the previous size before the assignment stores the new one,
            // and size starts at -1 so the first match only records a size. A timeout gives 0.
            for (long size = -1, i = 0; i < 120; i++)
            {
                Thread.Sleep(500);
                var pdfs = Directory.Exists(folder) ? Directory.GetFiles(folder).Except(before).ToList() : new List<string>();
                if (pdfs.Count == jobs && size == (size = pdfs.Sum(pdf => new FileInfo(pdf).Length)))
                    return pdfs.Sum(Pages);
            }
            return 0;
        }

        [Fact]
        public void PrintSendsPagesToDefaultPrinter()
        {
            var manager = new ImageObjectManager();
            manager.ImageCollection.AddRange(Pictures(2));
            // Two pictures must print as two pages in one job.
            Assert.Equal(2, PrintedPages(() => new Printer().Print(manager)));

            // Каждая копия - отдельное задание на одну копию
            var printer = new Printer();
            // Two copies are expected as two jobs of two pages each, so four pages in total.
            printer.Settings.Copies = 2;
            Assert.Equal(4, PrintedPages(() => printer.Print(manager), 2));

            manager.ImageCollection.AddRange(Pictures(3));
            Exception demo = null;
            // With five pictures, Print throws, yet three pages still arrive. Record.Exception
            // keeps the throw from escaping so PrintedPages can go on waiting for the output.
            Assert.Equal(3, PrintedPages(() => demo = Record.Exception(() => new Printer().Print(manager))));
            Assert.NotNull(demo);
        }
    }
}

/*
 * Runs the LibraryExample program under mono as a child process and checks the lines it prints for
 * its scan, print and form commands. Devices are folders under a fresh temporary directory, passed
 * through TWAIN_STANDIN_DEVICES, and their PNG files serve as the pages they return. The scan test
 * expects those pages in file-name order. Run asserts a zero exit code, so each test also fails
 * when the program itself fails.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using CoreEngine;
using ImageProcessing;
using Xunit;

namespace ImageStation.Tests
{
    /// <summary>
    /// xUnit runs tests of the same collection one after another, which keeps the print jobs of
    /// different tests apart.
    /// </summary>
    [Collection("Printer")]
    public class LibraryExampleTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty directory.
        /// </summary>
        private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Картинка PNG 200x150 цвета fill с черным прямоугольником black.
        /// </summary>
        private static string Png(string path, Color fill, Rectangle black)
        {
            using (var bitmap = new Bitmap(200, 150))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(fill);
                    graphics.FillRectangle(Brushes.Black, black);
                }
                bitmap.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Пример с аргументами; устройства - папки в _root. Возвращает строки его вывода.
        /// </summary>
        private string[] Run(string arguments)
        {
            var startInfo = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LibraryExample.exe") + "\" " + arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.EnvironmentVariables["TWAIN_STANDIN_DEVICES"] = _root;

            // The timer kills a hung program after 60 seconds. Output is read to the end before
            // WaitForExit so that a full output pipe cannot block the child.
            using (var process = Process.Start(startInfo))
            using (new Timer(_ => process.Kill(), null, 60000, Timeout.Infinite))
            {
                // Lines are split on '\n' only, and empty lines are dropped.
                var lines = process.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return lines;
            }
        }

        [Fact]
        public void ScanAsComHostReportsEachPageThroughTheEvents()
        {
            var device = Directory.CreateDirectory(Path.Combine(_root, "Test-Scanner")).FullName;
            for (var i = 0; i < 6; i++)
            {
                // Transparent pages, each with a single black pixel at column i, so every page
                // file has different bytes and the byte comparison below tells the pages apart.
                Png(Path.Combine(device, "page" + i + ".png"), Color.Transparent, new Rectangle(i, 0, 1, 1));
            }

            string[] lines = Run("scan Test-Scanner");

            // События в порядке страниц (шесть страниц: Mono меняет порядок, когда в очереди окна много вызовов)
            Assert.Equal(new[] { "Scanner: Test-Scanner" }.Concat(Enumerable.Range(0, 6).SelectMany(i => new[] { "BeforeTransfer: " + i, "PostTransfer: " + i }))
                .Concat(new[] { "PostAllTransfers: 6 page(s)" }),
                lines.Where(l => l.StartsWith("Scanner") || l.Contains("Transfer")).Select(l => l.StartsWith("PostTransfer") ? l.Substring(0, l.LastIndexOf(' ')) : l));
            // A PostTransfer line reads "PostTransfer: <index> <path>", so element 2 is the saved
            // path, which the order check above cut off.
            var files = lines.Where(l => l.StartsWith("PostTransfer: ")).Select(l => l.Split(' ')).ToArray();
            for (var i = 0; i < 6; i++)
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(device, "page" + i + ".png")), File.ReadAllBytes(files[i][2]));
                // Thumbnails are half the 200x150 page size.
                Assert.Contains("Thumbnail: " + files[i][2] + " 100x75", lines);
            }
        }

        [Fact]
        public void PrintTakesMultipageFilesPageByPageUpToTheDemoLimit()
        {
            var pages = new[] { Color.Red, Color.Green }.Select((color, i) => new ImageObject(Png(Path.Combine(_root, i + ".png"), color, Rectangle.Empty))).ToList();
            var tiff = Path.Combine(_root, "multi.tif");
            ImageSaveHelper.SaveToTiff(2, tiff, i => (Bitmap)pages[i].Image);
            var pdf = Path.Combine(_root, "doc.pdf");
            new ImageObjectManager().SaveBytesToPdf(pages, pdf);

            string[] lines = null;
            // Both files hold the same two pages, four in all, but only three are expected to
            // print, with the demo-limit message as the only output line.
            Assert.Equal(3, CoreEngineTests.PrintedPages(() => lines = Run("print \"" + tiff + "\" \"" + pdf + "\"")));
            Assert.Equal(new[] { "В демо-версии можно распечатать не более 3 страниц" }, lines);
        }

        [Fact]
        public void FormReportsBlankPageAndCloses()
        {
            var device = Directory.CreateDirectory(Path.Combine(_root, "Flatbed")).FullName;
            // Page 0 is all white and page 1 carries a 100x50 black rectangle, so only the first
            // should be reported blank.
            Png(Path.Combine(device, "0.png"), Color.White, Rectangle.Empty);
            Png(Path.Combine(device, "1.png"), Color.White, new Rectangle(50, 50, 100, 50));

            // No device is named in the arguments; the pages reach the form only through the
            // Flatbed folder.
            string[] lines = Run("form");

            Assert.Contains("Recognition: scan_0.jpg IsBlank", lines);
            Assert.Contains(lines, l => l.StartsWith("Recognition: scan_1.jpg valid="));
            Assert.Equal("Form closed: OK", lines.Last());
        }
    }
}

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ImageStation.Tests
{
    public class LibraryExampleTests
    {
        [Fact]
        public void ScanAsComHostReportsEachPageThroughTheEvents()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var device = Directory.CreateDirectory(Path.Combine(root, "Test-Scanner")).FullName;
            for (var i = 0; i < 6; i++)
            {
                using (var bitmap = new Bitmap(200, 150))
                {
                    bitmap.SetPixel(i, 0, Color.Black);
                    bitmap.Save(Path.Combine(device, "page" + i + ".png"), ImageFormat.Png);
                }
            }
            var startInfo = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LibraryExample.exe") + "\" scan Test-Scanner");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.EnvironmentVariables["TWAIN_STANDIN_DEVICES"] = root;

            string[] lines;
            using (var process = Process.Start(startInfo))
            using (new Timer(_ => process.Kill(), null, 60000, Timeout.Infinite))
            {
                lines = process.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            // События в порядке страниц (шесть страниц: Mono меняет порядок, когда в очереди окна много вызовов)
            Assert.Equal(new[] { "Scanner: Test-Scanner" }.Concat(Enumerable.Range(0, 6).SelectMany(i => new[] { "BeforeTransfer: " + i, "PostTransfer: " + i }))
                .Concat(new[] { "PostAllTransfers: 6 page(s)" }),
                lines.Where(l => l.StartsWith("Scanner") || l.Contains("Transfer")).Select(l => l.StartsWith("PostTransfer") ? l.Substring(0, l.LastIndexOf(' ')) : l));
            var files = lines.Where(l => l.StartsWith("PostTransfer: ")).Select(l => l.Split(' ')).ToArray();
            for (var i = 0; i < 6; i++)
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(device, "page" + i + ".png")), File.ReadAllBytes(files[i][2]));
                Assert.Contains("Thumbnail: " + files[i][2] + " 100x75", lines);
            }
        }
    }
}

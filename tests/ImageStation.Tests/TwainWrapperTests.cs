/*
 * Runs TwainWrapper.exe under mono as a child process and checks its line protocol. The first test
 * puts two PNG pages into a WIA-Test device folder under the directory named by
 * TWAIN_STANDIN_DEVICES. It reads each event line from the child's stdout and answers on stdin
 * with OK, or with HACK_closed after the first OnPostTransfer, until OnPostAllTransfer arrives. It
 * then compares the received lines and the saved files with the expected ones. The second test
 * only checks that a run without arguments exits within 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Xunit;

namespace ImageStation.Tests
{
    public class TwainWrapperTests
    {
        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public void ScanRunReportsEachPageAndStopsOnHackClosed(bool closeAfterFirstPage, int pages)
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var device = Directory.CreateDirectory(Path.Combine(root, "WIA-Test")).FullName;
            var tmpDir = Directory.CreateDirectory(Path.Combine(root, "out")).FullName;
            // Widths 10 and 11 give the two pages different bytes, so the file comparison below
            // catches pages that were saved in the wrong order.
            for (var i = 0; i < 2; i++)
            {
                using (var bitmap = new Bitmap(10 + i, 10))
                {
                    bitmap.Save(Path.Combine(device, "page" + i + ".png"), ImageFormat.Png);
                }
            }
            var startInfo = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwainWrapper.exe") + "\" \"DefaultScannerName=WIA-Test\" \"TmpDir=" + tmpDir + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.EnvironmentVariables["TWAIN_STANDIN_DEVICES"] = root;

            var lines = new List<string>();
            using (var process = Process.Start(startInfo))
            using (new Timer(_ => process.Kill(), null, 60000, Timeout.Infinite))
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    lines.Add(line);
                    // The final event gets no answer, so the loop leaves before writing to stdin.
                    if (line.StartsWith("OnPostAllTransfer"))
                    {
                        break;
                    }
                    // With closeAfterFirstPage true, page 0's OnPostTransfer is answered with
                    // HACK_closed, so only that page is expected (pages = 1). Otherwise both pages
                    // come through (pages = 2).
                    process.StandardInput.WriteLine(closeAfterFirstPage && line.StartsWith("OnPostTransfer") ? "HACK_closed" : "OK");
                }
                Assert.True(process.WaitForExit(30000));
            }

            var expected = new List<string>();
            for (var i = 0; i < pages; i++)
            {
                var file = Path.Combine(tmpDir, "scan_" + i + ".jpg");
                expected.Add("OnBeforeTransferEvent;" + tmpDir + ";" + i);
                expected.Add("OnPostTransfer;" + file + ";;" + i);
                // Despite the .jpg name, the saved file must hold the source PNG's bytes
                // unchanged.
                Assert.Equal(File.ReadAllBytes(Path.Combine(device, "page" + i + ".png")), File.ReadAllBytes(file));
            }
            expected.Add("OnPostAllTransfer;");
            Assert.Equal(expected, lines);
            Directory.Delete(root, true);
        }

        [Fact]
        public void WithoutArgumentsTheRunEnds()
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwainWrapper.exe") + "\"");
            startInfo.UseShellExecute = false;
            using (var process = Process.Start(startInfo))
            {
                bool exited = process.WaitForExit(30000);
                if (!exited)
                {
                    process.Kill();
                }
                Assert.True(exited);
            }
        }
    }
}

/*
 * Each test gets its own temporary folder and a new shown form holding a strip and a preview.
 * Files are added through Load, which pumps the window's messages until the manager's "images
 * added" event has fired once more. The resulting order is checked through Shown, which also
 * requires the strip to hold the same objects in the same order as the collection. Dragging uses
 * the external xdotool to move the real mouse pointer, so those tests need an X display. The
 * scanner list comes from the subfolders of the folder named by an environment variable.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CoreEngine;
using ImageControls.WinForms;
using ImageProcessing;
using Xunit;

namespace ImageStation.Tests
{
    /// <summary>
    /// A strip and a preview joined to one ImageObjectManager by ControlsManager, as ProcessViewForm joins
    /// them, in a shown window whose handle is the manager's owner: files load on a background thread and
    /// reach the controls through the window's message queue, which the tests pump.
    /// </summary>
    public class ImageControlsTests : IDisposable
    {
        /// <summary>
        /// Removed with all its files in Dispose.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly Form _form = new Form { Size = new Size(800, 600) };
        private readonly MiniPreViewControl _strip = new MiniPreViewControl { Dock = DockStyle.Left, Width = 200 };
        private readonly PreViewControl _preview = new PreViewControl { Dock = DockStyle.Fill };
        private readonly ImageObjectManager _manager = new ImageObjectManager();
        /// <summary>
        /// Counts how many times the manager has reported a finished add; Load waits for this count
        /// to grow by one.
        /// </summary>
        private int _loads;

        public ImageControlsTests()
        {
            // The preview (Fill) is added before the strip (Left). WinForms docks the last-added
            // control first, so the strip takes its 200-pixel column and the preview fills the
            // rest.
            _form.Controls.Add(_preview);
            _form.Controls.Add(_strip);
            _manager.SetControlManager(new ControlsManager(_strip, _preview));
            _manager.ScrollOnAddedItem = true;
            _manager.OnImagesAddedEvent += () => _loads++;
            // Mono's PictureBox loads ImageLocation asynchronously, and xunit waits after a test for such
            // operations, which need the message loop: load at once instead.
            _preview.PictureBox.WaitOnLoad = true;
            // The form's handle exists only once it is shown, so OwnerPtr is set after Show.
            _form.Show();
            _manager.OwnerPtr = _form.Handle;
        }

        public void Dispose()
        {
            _form.Dispose();
            Directory.Delete(_dir, true);
        }

        private string Jpeg()
        {
            // Each call writes the same path, so calling it again overwrites the file.
            var path = Path.Combine(_dir, "a.jpg");
            using (var bitmap = new Bitmap(40, 30))
                bitmap.Save(path, ImageFormat.Jpeg);
            return path;
        }

        private string Tiff()
        {
            var path = Path.Combine(_dir, "b.tif");
            // One 50x60 bitmap serves all three pages; the delegate ignores the page index.
            using (var page = new Bitmap(50, 60))
                ImageSaveHelper.SaveToTiff(3, path, i => page);
            return path;
        }

        private void Load(params string[] files)
        {
            // The target count is taken before AddImages, so a load that finishes quickly is still
            // seen.
            var loads = _loads + 1;
            _manager.AddImages(files, true);
            // Application.DoEvents lets the background loader's results reach the controls through
            // the message queue; after 60 seconds the test fails instead of hanging.
            var stop = DateTime.Now.AddSeconds(60);
            while (_loads < loads)
            {
                Assert.True(DateTime.Now < stop, "loading timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private string Shown()
        {
            // Strip and collection hold the same objects in the same order: file name and page of each.
            Assert.Equal(_manager.ImageCollection.Cast<object>(), _strip.Items.Select(i => i.Tag));
            // Each entry prints as file name plus page index. A JPEG's page index prints as
            // nothing and TIFF pages as 0, 1, 2, giving "a.jpg b.tif0".
            return string.Join(" ", _manager.ImageCollection.Select(i => Path.GetFileName(i.FilePath) + i.PageIndex));
        }

        [Fact]
        public void AddingFilesShowsTheirPagesInOrderUpToTheDemoLimit()
        {
            var text = Path.Combine(_dir, "c.txt");
            File.WriteAllText(text, "no image");
            // The text file adds nothing, so one JPEG and three TIFF pages give four entries, and
            // the first of them is shown in the preview.
            Load(Jpeg(), Tiff(), text);
            Assert.Equal("a.jpg b.tif0 b.tif1 b.tif2", Shown());
            Assert.Same(_manager.ImageCollection[0], _preview.PictureBox.CurrentImageObject);

            var pdf = Path.Combine(_dir, "d.pdf");
            // A PDF built from the first two entries comes back as two pages, indexed 1 and 2,
            // whereas TIFF pages are indexed from 0.
            _manager.SaveBytesToPdf(_manager.ImageCollection.Take(2).ToList(), pdf);
            Load(pdf);
            Assert.Equal("a.jpg b.tif0 b.tif1 b.tif2 d.pdf1 d.pdf2", Shown());

            // Without an owner the files load at once and no limit message is shown.
            _manager.OwnerPtr = null;
            // With no owner, AddImages is synchronous, so the counts are checked right away
            // without Load; all 20 copies of the same path are kept.
            _manager.AddImages(Enumerable.Repeat(Path.Combine(_dir, "a.jpg"), 20).ToArray(), true);
            Assert.Equal(20, _strip.Items.Count);
            Assert.Equal(20, _manager.ImageCollection.Count);
        }

        [Fact]
        public void SelectingTheSecondThumbnailShowsItWithItsInformation()
        {
            Load(Jpeg(), Tiff());
            // The first item is deselected before the second is selected, so exactly one thumbnail
            // is selected; the selection alone must make it current and shown.
            _strip.Items[0].Selected = false;
            _strip.Items[1].Selected = true;

            var second = _manager.ImageCollection[1];
            Assert.Same(second, _manager.Current);
            Assert.Same(second, _preview.PictureBox.CurrentImageObject);
            // The information label inside the preview's first child must show the file name and
            // the page size as width x height.
            var info = _preview.Controls[0].Controls.OfType<Label>().Single().Text;
            Assert.Contains("Имя файла: b.tif", info);
            Assert.Contains("Разрешение:50x60", info);
        }

        [Fact]
        public void DeletingRemovesTheSelectedImageOrAll()
        {
            Load(Jpeg(), Tiff());
            _strip.Items[0].Selected = false;
            _strip.Items[1].Selected = true;

            // With one thumbnail selected, only b.tif0 goes; passing true then removes every
            // entry.
            _manager.DeleteSelectedImages();
            Assert.Equal("a.jpg b.tif1 b.tif2", Shown());
            _manager.DeleteSelectedImages(true);
            Assert.Equal("", Shown());
        }

        /// <summary>
        /// Перетаскивает мышью (xdotool) первую миниатюру ленты вниз, за последнюю.
        /// </summary>
        private void DragFirstThumbnailToTheEnd()
        {
            // Points 10 pixels inside the strip's top and bottom edges, turned into screen
            // coordinates for xdotool.
            var from = _strip.PointToScreen(new Point(10, 10));
            var to = _strip.PointToScreen(new Point(10, _strip.Height - 10));
            // Presses the button, moves 20 pixels down, then jumps to the target and releases,
            // with pauses in between. The loop pumps messages while xdotool runs so the form
            // receives the mouse input live, and a final DoEvents handles the drop.
            using (var xdotool = Process.Start("xdotool", string.Format("mousemove {0} {1} sleep 0.3 mousedown 1 sleep 0.3 mousemove {0} {2} sleep 0.3 mousemove {3} {4} sleep 0.3 mouseup 1 sleep 0.5",
                from.X, from.Y, from.Y + 20, to.X, to.Y)))
            {
                while (!xdotool.HasExited)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
            Application.DoEvents();
        }

        [Fact]
        public void MovingForwardOrDraggingMovesTheThumbnailWithTheImage()
        {
            Load(Jpeg(), Tiff());
            // After loading, a.jpg is current. Moving it forward swaps it with the next entry,
            // giving "b.tif0 a.jpg b.tif1 b.tif2".
            Assert.True(_manager.MoveForwardCurrentDocument());
            Assert.Equal("b.tif0 a.jpg b.tif1 b.tif2", Shown());

            // Each drag moves the first thumbnail to the end, and the collection must follow.
            // Three drags rotate the order one place at a time.
            DragFirstThumbnailToTheEnd();
            Assert.Equal("a.jpg b.tif1 b.tif2 b.tif0", Shown());
            DragFirstThumbnailToTheEnd();
            Assert.Equal("b.tif1 b.tif2 b.tif0 a.jpg", Shown());
            DragFirstThumbnailToTheEnd();
            Assert.Equal("b.tif2 b.tif0 a.jpg b.tif1", Shown());
        }

        [Fact]
        public void ProcessViewFormListsTheScannersAndScansWithTheChosenOne()
        {
            // Two empty folders, and the combo box must list them in this order.
            foreach (var device in new[] { "Scanner A", "Scanner B" })
                Directory.CreateDirectory(Path.Combine(_dir, device));
            Environment.SetEnvironmentVariable("TWAIN_STANDIN_DEVICES", _dir);

            using (var form = new ProcessViewForm())
            {
                string scanned = null;
                // Replacing ScanExecute records which scanner name a click passes, instead of
                // scanning.
                form.ScanExecute = (name, manager) => scanned = name;
                // StatusStrip derives from ToolStrip, so it is excluded to find the single tool
                // bar.
                var toolBar = form.Controls.OfType<ToolStrip>().Single(t => !(t is StatusStrip));
                var scanners = toolBar.Items.OfType<ToolStripComboBox>().Single();
                Assert.Equal(new object[] { "Scanner A", "Scanner B" }, scanners.Items.Cast<object>());

                scanners.SelectedIndex = 1;
                // The test takes the first button on the tool bar as the scan button; it must pass
                // the combo box's selected name, "Scanner B".
                toolBar.Items.OfType<ToolStripButton>().First().PerformClick();
                Assert.Equal("Scanner B", scanned);
            }
        }
    }
}

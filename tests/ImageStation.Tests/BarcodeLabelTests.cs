/*
 * Checks that BarcodeBitmapCreator picks the right drawer for each of four delivery-label info
 * types and that a label prints as one page. The first test builds each kind through the creator
 * and through its drawer class directly, then compares the two images byte for byte. The second
 * counts printed pages through CoreEngineTests.PrintedPages, which reads the default CUPS-PDF
 * printer's output, so the class sits in the same "Printer" collection.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using CoreEngine.Print.Barcode;
using Xunit;

namespace ImageStation.Tests
{
    /// <summary>
    /// Этикетки доставки: картинка для каждого вида данных и её печать на принтере по умолчанию.
    /// </summary>
    [Collection("Printer")]
    public class BarcodeLabelTests
    {
        /// <summary>
        /// Fills the fields every label kind shares and returns the same object typed as T. An info
        /// built inline with its own initializer can therefore be passed straight in and keep its
        /// kind.
        /// </summary>
        private static T Label<T>(T info) where T : GeneralBarcodeInfo
        {
            info.BarcodeNumber = "4600000000017";
            info.PalleteNumber = "П-12";
            info.Number = "ЗК-2041";
            info.Address = "г. Москва, ул. Садовая, д. 5";
            info.Name = "Иванов Иван";
            return info;
        }

        /// <summary>
        /// Encodes the bitmap as BMP in memory. Equal byte arrays then mean equal header (size and
        /// pixel format) and equal pixel rows.
        /// </summary>
        private static byte[] Pixels(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                return stream.ToArray();
            }
        }

        [Fact]
        public void EachInfoKindGetsItsOwnLabel()
        {
            // Each info is paired with the drawer type expected for it; Activator.CreateInstance
            // below needs that type to have a public parameterless constructor.
            var kinds = new (GeneralBarcodeInfo Info, Type Drawer)[]
            {
                (Label(new BarcodeInfo { Date = "14.12.2026", Phone = "+7 900 000-00-01" }), typeof(BarcodeBitmap)),
                (Label(new PalletBarcodeInfo()), typeof(PalletBarcodeBitmap)),
                (Label(new ExtendedBarcodeInfo { DateOfPrint = "13.12.2026", TryNumber = 2, Phone = "+7 900 000-00-01",
                    Wishes = "После 18:00", ReceiverType = "К", DeliveryDate = "14.12", NumberOfStop = "3" }), typeof(ExtendedBarcodeBitmap)),
                (Label(new BarcodeRouteInfo { Date = "14.12.2026", Phone = "101000" }), typeof(BarcodeRouteBitmap)),
            };
            foreach (var kind in kinds)
            {
                // The creator's output and the chosen drawer's output for the same info must match
                // exactly, and every kind must be 1170x840; the drawer name labels a failing case.
                using (var label = BarcodeBitmapCreator.CreateBarcodeBitmap(kind.Info))
                using (var expected = ((BarcodeBitmapAstract)Activator.CreateInstance(kind.Drawer)).Create(kind.Info))
                {
                    Assert.Equal(new Size(1170, 840), label.Size);
                    Assert.True(Pixels(expected).SequenceEqual(Pixels(label)), kind.Drawer.Name);
                }
            }
        }

        [Fact]
        public void PrintedLabelIsOnePage()
        {
            using (var label = BarcodeBitmapCreator.CreateBarcodeBitmap(Label(new BarcodeInfo { Date = "14.12.2026" })))
            {
                // A fresh PrinterSettings names the system default printer, which PrintedPages
                // expects to be CUPS-PDF.
                Assert.Equal(1, CoreEngineTests.PrintedPages(() => new BarcodePrinter(new PrinterSettings().PrinterName).Print(label)));
            }
        }
    }
}

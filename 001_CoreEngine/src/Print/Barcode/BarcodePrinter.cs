/*
 * Sends one barcode bitmap to a named printer through the general Printer class, using page
 * settings built for a small label. The constructor stores the printer name and then builds these
 * settings, and callers may replace Settings before calling Print. Print encodes the bitmap as BMP
 * bytes, wraps them in a one-item image manager and hands that to Printer, which applies the print
 * range and copy count from Settings.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Security.Permissions;
using System.EnterpriseServices;

namespace CoreEngine.Print.Barcode
{
    public class BarcodePrinter
    {
        public PrinterSettings Settings { get; set; }
        private String printerName;

        public BarcodePrinter(String printerName)
        {
            this.printerName = printerName;
            // GetDefaultSettings reads printerName, so the field must be assigned before this
            // call.
            this.Settings = this.GetDefaultSettings();
        }
        public void Print(Bitmap barcodeBitmap)
        {
            Printer p = new Printer();
            // The Printer setter puts this same settings object on its PrintDocument, so Printer
            // changes the Copies value here during the job and then restores it.
            p.Settings = this.Settings;
            
            MemoryStream ms;
            ms = new MemoryStream();
            barcodeBitmap.Save(ms, ImageFormat.Bmp);
            Byte[] bytes = ms.ToArray();
            var manager = new ImageObjectManager();
            manager.ImageCollection.Add(new ImageObject(bytes));
            p.Print(manager);
        }
        public PrinterSettings GetDefaultSettings()
        {
            PrinterSettings test = new PrinterSettings
            {
                PrinterName = this.printerName
            };

            // PaperSize dimensions are in hundredths of an inch, so this label is 4.3 by 2.56
            // inches.
            PaperSize ps = new PaperSize(
                "Barcode",
                430,
                256
            );
            test.DefaultPageSettings.PaperSize = ps;
            Margins m = new Margins
            {
                Left = 300
            };

            test.DefaultPageSettings.Margins = m;

            PrinterResolution res = new PrinterResolution();
            res.X = -4;
            res.Y = -1;
            res.Kind = PrinterResolutionKind.High;

            test.DefaultPageSettings.PrinterResolution = res;

            return test;
        }
    }
}

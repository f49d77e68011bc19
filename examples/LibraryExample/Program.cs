using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CoreEngine;
using CoreEngine.Print.Barcode;
using ImageControls.WinForms;
using TwainDotNet;

namespace LibraryExample
{
    /// <summary>
    /// Пример внешнего вызывающего: то, что делают COM-хост, печать этикеток и программа с окном
    /// ProcessViewForm. Каждый результат выводится строкой на stdout.
    /// Аргументы: scan &lt;устройство&gt; [файлы .tif/.pdf] | print &lt;файлы&gt; | label &lt;файл.png&gt; | form.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : null)
            {
                case "scan":
                    Scan(args[1], args.Skip(2).ToArray());
                    return 0;
                case "print":
                    dynamic printer = CreateObject("CoreEngine.Com.Printer");
                    var manager = new ImageObjectManager();
                    // Многостраничные TIFF и PDF добавляются по страницам, как в ленте программы.
                    foreach (var document in args.Skip(1).Select(file => new ImageObject(file)))
                    {
                        manager.ImageCollection.AddRange(document.IsImage() ? new List<ImageObject> { document } : document.GetInnerPages(true));
                    }
                    try
                    {
                        printer.Print(manager);
                        Console.WriteLine("Printed " + manager.ImageCollection.Count + " page(s) on " + new PrinterSettings().PrinterName);
                    }
                    catch (Exception ex)
                    {
                        // Ограничение демо-режима: первые страницы напечатаны, сообщение показывается, как в программе.
                        Console.WriteLine(ex.Message);
                    }
                    return 0;
                case "label":
                    Label(args[1]);
                    return 0;
                case "form":
                    Form();
                    return 0;
            }
            Console.WriteLine("LibraryExample scan <device> [file.tif|file.pdf ...] | print <files> | label <file.png> | form");
            return 1;
        }

        /// <summary>
        /// Как CreateObject COM-хоста: класс находится по ProgId в сборке CoreEngine.
        /// </summary>
        private static object CreateObject(string progId)
        {
            var type = Assembly.Load("CoreEngine").GetTypes()
                .First(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                    .Any(a => ((ProgIdAttribute)a).Value == progId));
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Сканирование через позднее связывание, события — как приёмник IComEvents COM-хоста.
        /// </summary>
        private static void Scan(string device, string[] files)
        {
            dynamic scanner = CreateObject("CoreEngine.Com");
            var sink = new ScanEventSink();
            // Приёмник подключается к событиям исходного интерфейса по именам его методов.
            var source = ((ComSourceInterfacesAttribute)Attribute.GetCustomAttribute(((object)scanner).GetType(), typeof(ComSourceInterfacesAttribute))).Value;
            foreach (var method in Type.GetType(source.Split('\0')[0] + ", CoreEngine").GetMethods())
            {
                var eventInfo = ((object)scanner).GetType().GetEvent(method.Name);
                eventInfo.AddEventHandler(scanner, Delegate.CreateDelegate(eventInfo.EventHandlerType, sink, method.Name));
            }
            for (string name = scanner.GetNextScanner(); name != null; name = scanner.GetNextScanner())
            {
                Console.WriteLine("Scanner: " + name);
            }
            for (string name = scanner.GetNextColor(); name != null; name = scanner.GetNextColor())
            {
                Console.WriteLine("Color: " + name);
            }
            scanner.SetScanner(device);
            scanner.SetColor("Color");
            scanner.SetDPI(300);
            scanner.Scan();
            // События приходят через очередь сообщений окна сканера.
            while (sink.Files == null)
            {
                Application.DoEvents();
            }
            foreach (var file in sink.Files)
            {
                byte[] thumbnail = scanner.GetThumbnail(file, 100, 100);
                using (var image = Image.FromStream(new MemoryStream(thumbnail)))
                {
                    Console.WriteLine("Thumbnail: " + file + " " + image.Width + "x" + image.Height);
                }
            }
            foreach (var file in files)
            {
                if (file.EndsWith(".pdf"))
                {
                    byte[] page = scanner.GetPdfAsImageBytes(file, 1, 72);
                    Console.WriteLine("PDF page 1: " + file + " " + page.Length + " bytes");
                    continue;
                }
                int count = scanner.TiffFrameCount(file);
                for (var i = 0; i < count; i++)
                {
                    byte[] frame = scanner.TiffFrameToArray(file, i);
                    Console.WriteLine("TIFF frame " + i + ": " + file + " " + frame.Length + " bytes");
                }
            }
            scanner.Dispose();
        }

        private class ScanEventSink
        {
            public string[] Files;

            public void BeforeTransfer(int obj)
            {
                Console.WriteLine("BeforeTransfer: " + obj);
            }

            public void PostTransfer(string obj1, string obj2, int obj3)
            {
                Console.WriteLine("PostTransfer: " + obj3 + " " + obj1 + (string.IsNullOrEmpty(obj2) ? "" : " " + obj2));
            }

            public void PostAllTransfers(string[] obj1, string obj2)
            {
                Console.WriteLine("PostAllTransfers: " + obj1.Length + " page(s)" + (string.IsNullOrEmpty(obj2) ? "" : " " + obj2));
                Files = obj1;
            }
        }

        /// <summary>
        /// Этикетка доставки: картинка в PNG и печать на принтере по умолчанию.
        /// </summary>
        private static void Label(string pngFile)
        {
            var info = new BarcodeInfo
            {
                BarcodeNumber = "4600000000017",
                PalleteNumber = "П-12",
                Number = "ЗК-2041",
                Date = "14.12.2026",
                Phone = "+7 900 000-00-01; +7 900 000-00-02",
                Address = "г. Москва, ул. Садовая, д. 5, кв. 12",
                Name = "Иванов Иван Иванович"
            };
            using (var bitmap = BarcodeBitmapCreator.CreateBarcodeBitmap(info))
            {
                bitmap.Save(pngFile, ImageFormat.Png);
                Console.WriteLine("Label: " + pngFile + " " + bitmap.Width + "x" + bitmap.Height);
                var printerName = new PrinterSettings().PrinterName;
                new BarcodePrinter(printerName).Print(bitmap);
                Console.WriteLine("Label printed on " + printerName);
            }
        }

        /// <summary>
        /// Окно сканирования с обратными вызовами; кнопки нажимаются так, как их нажал бы пользователь.
        /// </summary>
        private static void Form()
        {
            using (var form = new ProcessViewForm())
            {
                var items = form.Controls.OfType<ToolStrip>().SelectMany(bar => bar.Items.OfType<ToolStripButton>()).ToArray();
                form.ScanExecute = (scannerName, manager) =>
                {
                    Console.WriteLine("ScanExecute: " + scannerName);
                    manager.GetImagesFromScanner(scannerName, new ScanSettings { Color = "Color" }, (files, error) =>
                    {
                        Console.WriteLine("Scanned: " + files.Length + " page(s), in the form: " + manager.ImageCollection.Count);
                        form.BeginInvoke(new Action(items[1].PerformClick));
                    });
                };
                form.RecognitionExecute = manager =>
                {
                    foreach (var image in manager.ImageCollection)
                    {
                        var valid = image.ValidateImage(150, false);
                        try
                        {
                            image.PrepareToRecognotion();
                        }
                        catch (Exception ex)
                        {
                            // Пустая страница ("IsBlank") не распознаётся.
                            Console.WriteLine("Recognition: " + image.GetFileName() + " " + ex.Message);
                            continue;
                        }
                        int width = 1000, height = 1000;
                        var base64 = image.ResizeImageToBase64String(ref width, ref height);
                        Console.WriteLine("Recognition: " + image.GetFileName() + " valid=" + valid + " " + width + "x" + height + " base64 " + base64.Length);
                    }
                    return true;
                };
                form.Shown += (s, e) => form.BeginInvoke(new Action(items[0].PerformClick));
                Console.WriteLine("Form closed: " + form.ShowDialog());
            }
        }
    }
}

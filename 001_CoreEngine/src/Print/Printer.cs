/*
 * Prints a set of stored images, one image per page, through a single PrintDocument, and the class
 * is exposed to COM. Print takes the image collection and turns the print range in the settings
 * into a sorted, duplicate-free list of zero-based indices: all pages, a from-to span, or the
 * caller's indices. It then runs one print job per copy. At the start of each job, BeginPrint
 * resets currentPage. Each PrintPage event then asks GetNextImage for the next selected index and
 * draws that image. The handlers read files, selection and currentPage, so Print must set these
 * before it starts the jobs.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.EnterpriseServices;
using ImageProcessing;

namespace CoreEngine.Print
{
    /// <summary>
    /// 打印成像件
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Transaction(TransactionOption.Disabled)]
    [ProgId("CoreEngine.Com.Printer")]
    [Guid("C8E054E1-B97C-4019-BAB6-EDA0552C6B9E")]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class Printer
    {
        /// <summary>
        /// 打印时，当前打印到第几页
        /// </summary>
        private int currentPage;
        /// <summary>
        /// 打印文档
        /// </summary>
        private PrintDocument printDoc;
        /// <summary>
        /// 需要打印的目标文件
        /// </summary>
        private ImageObjectCollection files;
        /// <summary>
        /// 需要打印的目标部分
        /// </summary>
        private int[] selection;
        /// <summary>
        /// 打印设置
        /// </summary>
        public PrinterSettings Settings
        {
            get
            {
                return printDoc.PrinterSettings;
            }
            set
            {
                printDoc.PrinterSettings = value;
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public Printer()
        {
            printDoc = new System.Drawing.Printing.PrintDocument();

            // BeginPrint fires on every printDoc.Print call, so each copy starts again from the
            // lowest selected index.
            printDoc.BeginPrint += (s, e) =>
            {
                currentPage = -1;
            };

            printDoc.PrintPage += new PrintPageEventHandler(printDoc_PrintPage);
        }

        /// <summary>
        /// 打开打印对话框
        /// </summary>
        public DialogResult ShowPrinterDialog()
        {
            using (PrintDialog dialog = new PrintDialog())
            {
                dialog.AllowCurrentPage = true;
                dialog.AllowSelection = true;
                dialog.AllowSomePages = true;
                dialog.UseEXDialog = true;
                dialog.Document = printDoc;
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    printDoc.PrinterSettings = dialog.PrinterSettings;
                }
                return result;
            }
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="imageManager"></param>
        /// <param name="selectedIndices"></param>
        public void Print(ImageObjectManager imageManager, int[] selectedIndices = null)
        {
            files = imageManager.ImageCollection;
            switch (printDoc.PrinterSettings.PrintRange)
            {
                case PrintRange.AllPages:
                    selection = Enumerable.Range(0, files.Count).ToArray();
                    break;
                case PrintRange.SomePages:
                    // Pages are one-based in the dialog, so FromPage 2 and ToPage 4 become
                    // Range(1, 3), which gives the indices 1, 2 and 3.
                    selection = Enumerable.Range(printDoc.PrinterSettings.FromPage - 1, printDoc.PrinterSettings.ToPage - printDoc.PrinterSettings.FromPage + 1).ToArray();
                    break;
                case PrintRange.CurrentPage:
                case PrintRange.Selection:
                default:
                    // CurrentPage and Selection take the caller's indices, and fall back to every
                    // image when none are given.
                    selection = (selectedIndices != null) ? selectedIndices : Enumerable.Range(0, files.Count).ToArray();
                    break;
            }
            // Sorting before the cap below keeps the three lowest indices, and removing duplicates
            // stops an index from taking a slot twice.
            selection = selection.OrderBy(i => i).Distinct().ToArray();
            // An empty selection returns before printing; Enumerable.Max in the page handler would
            // throw on it.
            if (selection.Length == 0)
            {
                return;
            }
            bool isDemoRestriction = false;
            if (!imageManager.IsActivated)
            {
                // Without activation, only the first three indices are printed. The exception is
                // thrown only after those pages have been sent, so the caller gets both the output
                // and the error.
                if (selection.Length > 3)
                {
                    var s = selection.ToList();
                    s.RemoveRange(3, selection.Length - 3);
                    selection = s.ToArray();
                    isDemoRestriction = true;
                }
            }
            // Each copy prints the whole selection again as a separate job, so each job asks the
            // driver for one copy only.
            short copies = printDoc.PrinterSettings.Copies;
            printDoc.PrinterSettings.Copies = 1;
            for (int i = 0; i < copies; i++)
            {
                printDoc.Print();
            }
            // The original count is restored so that the caller's settings keep their copy number
            // after the jobs.
            printDoc.PrinterSettings.Copies = copies;
            if (isDemoRestriction)
            {
                throw new Exception(string.Format(CoreEngine.Properties.Resources.DemoPrintRestrictionText, 3));
            }
        }

        /// <summary>
        /// 打印过程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void printDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            Image image = GetNextImage();
            if (image != null)
            {
                // The image is stretched over the full page bounds and disposed right after
                // drawing, which closes the stream it was loaded from.
                e.Graphics.DrawImage(image,e.PageBounds);
                image.Dispose();
            }
            // With selection {0, 2, 5}, the page for index 2 reports more pages because 2 < 5; the
            // page for index 5 ends the job.
            e.HasMorePages = currentPage < Enumerable.Max(selection);
        }


        /// <summary>
        /// 获取下一张图片
        /// </summary>
        /// <returns></returns>
        private Image GetNextImage()
        {
            try{
                // First throws when no selected index is above currentPage, and currentPage then
                // returns to -1.
                currentPage = selection.First(i => i > currentPage);
            }catch(InvalidOperationException){
                currentPage = -1;
            }
            try
            {
                if (files[currentPage] == null)
                {
                    return null;
                }
                // The image keeps its stream open until it has been drawn.
                return ImageHelper.LoadBitmap(files[currentPage].Data);
            }
            catch (Exception ex)
            {
                // These three exceptions yield a blank page instead of aborting the job; any other
                // exception propagates out of the print call.
                if (ex is ArgumentOutOfRangeException
                    || ex is FileNotFoundException
                    || ex is OutOfMemoryException)
                {
                    return null;
                }
                throw;
            }
        }
    }
}

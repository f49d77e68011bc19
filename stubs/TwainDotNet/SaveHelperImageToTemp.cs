// Stand-in for the scanner library (not served): the temp folders and files that scanned pages are saved to.
using System;
using System.IO;

namespace TwainDotNet
{
    /// <summary>
    /// Сохранение отсканированных страниц во временные папки.
    /// </summary>
    public static class SaveHelperImageToTemp
    {
        private static readonly string RootPath = Path.Combine(Path.GetTempPath(), "ScannedImages");

        /// <summary>
        /// Создаёт новую папку для страниц одного сканирования; при DeleteExist сначала удаляет
        /// папки прежних сканирований.
        /// </summary>
        public static string PrepareTmpImagesDirectory(bool DeleteExist)
        {
            if (DeleteExist && Directory.Exists(RootPath))
            {
                Directory.Delete(RootPath, true);
            }
            return Directory.CreateDirectory(Path.Combine(RootPath, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Имя файла страницы с номером page в папке folderName.
        /// </summary>
        public static string GenearateFileName(string folderName, int page)
        {
            return Path.Combine(folderName, "scan_" + page + ".jpg");
        }

        public static void SaveToFile(string fileName, byte[] data)
        {
            File.WriteAllBytes(fileName, data);
        }
    }
}

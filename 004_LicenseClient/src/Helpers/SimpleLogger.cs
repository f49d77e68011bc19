using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace License.Client.Helpers
{
    /// <summary>
    /// Clase que registra la información de las excepciones en un fichero.
    /// </summary>
    internal static class SimpleLogger
    {
        /// <summary>
        /// Método que registra la información de la excepción en un fichero.
        /// </summary>
        /// <param name="method">Método en el que se ha producido la excepción.</param>
        /// <param name="exception">Excepción que ha producido el error.</param>
        [Conditional("DEBUG")]
        public static void SaveLogFile(string method, Exception exception)
        {
            // With Conditional("DEBUG") the call and its argument evaluation are removed from
            // builds without the DEBUG symbol.
            var startPath = Application.StartupPath;

            try
            {
                // Append creates the file if it is missing. ReadWrite sharing lets other writers
                // keep the log open at the same time.
                using (
                    var streamWriter =
                        new StreamWriter(new FileStream(Path.Combine(startPath, "license_log.txt"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    streamWriter.WriteLine(string.Format("{0} ({1}) - Method: {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), method));
                    // exception must not be null, since only IOException is caught.
                    streamWriter.WriteLine("Exception: " + exception);
                    streamWriter.WriteLine("StackTrace: " + exception.StackTrace);
                    streamWriter.WriteLine("Message: " + exception.Message);
                    streamWriter.WriteLine("InnerException: " + exception.InnerException);
                    streamWriter.WriteLine(String.Empty);
                }
            }
            catch (IOException)
            {
                // On IOException the entry is lost. The file is only created when absent, and no
                // write is retried.
                if (!File.Exists(Path.Combine(startPath, "license_log.txt")))
                {
                    File.Create(Path.Combine(startPath, "license_log.txt")).Dispose();
                }
            }
        }

        /// <summary>
        /// Guarda un mensaje en un archivo de texto.
        /// </summary>
        /// <param name="method">Método en el que se ha producido la excepción.</param>
        /// <param name="text">Mensaje.</param>
        [Conditional("DEBUG")]
        public static void SaveLogFile(string method, string text)
        {
            var startPath = Application.StartupPath;

            try
            {
                using (
                    var streamWriter =
                        new StreamWriter(new FileStream(Path.Combine(startPath, "license_log.txt"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    streamWriter.WriteLine(string.Format("{0} ({1}) - Method: {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), method));
                    streamWriter.WriteLine("Info text: " + text);
                    streamWriter.WriteLine(String.Empty);
                }
            }
            catch (IOException)
            {
                if (!File.Exists(Path.Combine(startPath, "license_log.txt")))
                {
                    File.Create(Path.Combine(startPath, "license_log.txt")).Dispose();
                }
            }
        }
    }
}

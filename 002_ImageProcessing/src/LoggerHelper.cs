namespace ImageProcessing
{
    using System;
    using System.IO;

    /// <summary>
    /// Запись сообщений и ошибок в один файл журнала (ImageStation.log во временной папке)
    /// </summary>
    public static class LoggerHelper
    {
        private static readonly string LogFile = Path.Combine(Path.GetTempPath(), "ImageStation.log");

        private static readonly object Sync = new object();

        /// <summary>
        /// Дописывает сообщение в журнал; isDebug помечает отладочное сообщение
        /// </summary>
        public static void WriteMessageToLog(string message, bool isDebug)
        {
            lock (Sync)
            {
                File.AppendAllText(
                    LogFile,
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, isDebug ? "DEBUG" : "INFO", message, Environment.NewLine));
            }
        }

        /// <summary>
        /// Дописывает ошибку в журнал вместе со стеком вызовов
        /// </summary>
        public static void WriteException(Exception exception)
        {
            lock (Sync)
            {
                File.AppendAllText(
                    LogFile,
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} ERROR {1}{2}", DateTime.Now, exception, Environment.NewLine));
            }
        }
    }
}

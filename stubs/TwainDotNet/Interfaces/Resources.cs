// Stand-in for the scanner library (not served): its UI texts.
namespace TwainDotNet.Interfaces.Properties
{
    /// <summary>
    /// Тексты библиотеки сканирования.
    /// </summary>
    public static class Resources
    {
        public static string ScanRepeaterQuestion
        {
            get { return "Продолжить сканирование"; }
        }

        public static string Question
        {
            get { return "Вопрос"; }
        }

        public static string Warning
        {
            get { return "Внимание"; }
        }
    }
}

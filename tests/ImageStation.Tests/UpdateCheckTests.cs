using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ImageStation.Entities;
using ImageStation.Properties;
using Xunit;

namespace ImageStation.Tests
{
    /// <summary>
    /// Проверка версии при запуске через заглушку сайта обновлений (updates.example - 127.0.0.1 в /etc/hosts, порт 80).
    /// VersionValidator не закрывает ответ сайта, а процесс держит не больше двух соединений с одним сайтом: в процессе
    /// тестов возможны только две проверки версии, отвечающие заглушке.
    /// </summary>
    public class UpdateCheckTests
    {
        /// <summary>
        /// Запускает заглушку сайта с версией version, создает и инициализирует MainForm, как Program, ждет запроса
        /// версии и done. Возвращает тексты показанных сообщений.
        /// </summary>
        private static List<string> Start(string version, SettingsManager settings, Func<bool> done)
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe") + "\" " + version + " 80");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            using (var server = Process.Start(startInfo))
            using (var form = new MainForm(settings))
            {
                try
                {
                    Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
                    var asked = Task.Run(() => server.StandardOutput.ReadLine());
                    form.Show();
                    return MainFormTests.Answer(() =>
                    {
                        form.Initialize();
                        MainFormTests.WaitFor(() => asked.IsCompleted && done());
                    });
                }
                finally
                {
                    if (!server.HasExited)
                        server.Kill();
                    server.WaitForExit();
                }
            }
        }

        [Fact]
        public void NewVersionIsOfferedAndRememberedOwnIsNot()
        {
            var settings = new SettingsManager(null);
            settings.Settings.IgnoreVersion = "";
            Assert.Equal(new[] { Resources.NewVersionMessage + ", " + Resources.DownloadNewVersionQuestion },
                Start("9.1", settings, () => settings.Settings.IgnoreVersion == "9.1"));

            // Своя версия 3.2.0 (3.2.0.0 без ".0") не предлагается
            Assert.Empty(Start("3.2.0", settings, () => true));
            Assert.Equal("9.1", settings.Settings.IgnoreVersion);
        }
    }
}

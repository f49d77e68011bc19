using CoreEngine;
using ImageStation.Entities;
using ImageStation.Properties;
using System;
using System.Threading;
using System.Windows.Forms;

namespace ImageStation
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// Exceptions on the UI thread are shown in a message box instead of closing the
			// application.
			Application.ThreadException += Application_ThreadException;
			Application.ApplicationExit += Application_ApplicationExit;

			// The named mutex admits one running copy. The one-second wait lets an exiting copy
			// release it, which it does as soon as its main form has closed.
			using (System.Threading.Mutex mutex = new System.Threading.Mutex(false, "ImageStation.Program"))
			{
				if (mutex.WaitOne(TimeSpan.FromSeconds(1)))
				{
					try
					{
						RunApplication();
					}
					finally
					{
						mutex.ReleaseMutex();
					}
				}
				else
				{
					MessageBox.Show(Resources.AnotherCopyIsRunning);
				}
			}
		}

		static void RunApplication()
		{
			// Culture changes before MainForm exists, so the form loads its resources in the
			// chosen language.
			SettingsManager settingsManager = new SettingsManager(null);

			if (!String.IsNullOrEmpty(settingsManager.Settings.LanguageCode))
			{
				CultureManager.Instance.ChangeCulture(settingsManager.Settings.LanguageCode);
			}
			MainForm mainForm = new MainForm(settingsManager);

			mainForm.Initialize();

			Application.Run(mainForm);
		}

		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			if (e.Exception != null)
				MessageBox.Show((e.Exception.InnerException ?? e.Exception).ToString());
		}

		static void Application_ApplicationExit(object sender, EventArgs e)
		{
			ImageObjectManager.ClearTempDirs();
		}
	}
}

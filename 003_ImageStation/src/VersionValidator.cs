/*
 * Checks in the background whether the version reported by the update site differs from this
 * assembly's version, and offers its download page once per new remote version. The constructor
 * subscribes to the main form's closing and starts a background thread. The thread fetches the
 * remote version, compares it with the local one and hands the prompt to the UI thread. Closing
 * the form aborts the thread if it is still running.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.IO;
using System.Diagnostics;
using ImageStation.Properties;

namespace ImageStation
{
	/// <summary>
	/// Класс, выполняющий валидацию версии программы
	/// </summary>
	internal class VersionValidator
	{
		#region Поля

		/// <summary>
		/// Владелец обработки
		/// </summary>
		private MainForm _owner;

		/// <summary>
		/// Поток выполнения обработки
		/// </summary>
		private Thread _thread;

		/// <summary>
		/// Адрес сайта
		/// </summary>
		private readonly string _siteUrl = "http://updates.example/";

		#endregion

		#region Конструктор

		/// <summary>
		/// Конструктор класса <see cref="VersionValidator"/>
		/// </summary>
		/// <param name="owner">Главная форма приложения</param>
		internal VersionValidator(MainForm owner)
		{
			_owner = owner;
			_owner.FormClosing += owner_FormClosing;
			_thread = new Thread(delegate(object obj)
			{
				try
				{
					string siteVersion = GetVersionFromStite();
					string clientVersion = AboutForm.AssemblyVersion;

					if (clientVersion.EndsWith(".0"))
					{ clientVersion = clientVersion.Remove(clientVersion.Length - 2, 2); }

					if (string.IsNullOrEmpty(siteVersion) || string.IsNullOrEmpty(clientVersion)) return;

					string version = _owner._settingsManager.Settings.IgnoreVersion;
					// This is a case-insensitive string equality, not a numeric ordering, so any
					// difference counts as a new version.
					if (string.Compare(siteVersion, clientVersion, true) != 0)
					{
						// A remote version already recorded as offered is not offered again.
						if (!string.IsNullOrEmpty(version) && string.Compare(version, siteVersion, true) == 0) return;

						Action un = new Action(
							delegate()
							{
								if (MessageBox.Show(_owner, string.Format("{0}, {1}",
									Resources.NewVersionMessage, Resources.DownloadNewVersionQuestion),
									Resources.Update + "...", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
								{
									Process.Start(_siteUrl + "Home/Download");
								}
							});

						if (_owner.InvokeRequired)
						{
							// BeginInvoke queues the prompt without waiting, so the next line runs
							// before the user answers.
							_owner.BeginInvoke(un);
						}
						else
						{
							un();
						}
						// The version is recorded whatever the user answers.
						_owner._settingsManager.Settings.IgnoreVersion = siteVersion;
					}
				}
				finally
				{
					// Clearing the field tells the closing handler that the worker has ended.
					_thread = null;
				}
			});

			_thread.IsBackground = true;
			// Resource strings on the worker then use the interface language.
			_thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
			_thread.Start();
		}

		#endregion

		#region Методы

		/// <summary>
		/// Возвращает номер версии выполняющей сборки с сайта
		/// </summary>
		/// <returns>Номер версии</returns>
		private string GetVersionFromStite()
		{
			string url = _siteUrl + "Home/GetVersion";

			HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
			if (request == null) return string.Empty;

			try
			{
				// 100000 ms is 100 seconds.
				request.Timeout = 100000;

				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				{
					string version = reader.ReadToEnd();

					return version;
				}
			}
			catch
			{ }
			// Any failure gives an empty string, which the worker treats as nothing to do.
			return string.Empty;
		}

		/// <summary>
		/// Обработчик события закрытия приложения
		/// </summary>
		private void owner_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (_owner != null)
			{
				_owner.FormClosing -= owner_FormClosing;
			}

			// The worker clears the field when it ends, so it is read once.
			Thread thread = _thread;
			if (thread != null)
			{
				thread.Abort();
				_thread = null;
			}
		}

		#endregion
	}
}

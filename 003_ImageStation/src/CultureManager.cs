using System;
using System.Globalization;
using System.Threading;

namespace ImageStation
{
	/// <summary>
	/// Управление языком интерфейса программы
	/// </summary>
	internal class CultureManager
	{
		private static readonly CultureManager _instance = new CultureManager();

		/// <summary>
		/// Единственный экземпляр
		/// </summary>
		public static CultureManager Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Возникает после смены языка интерфейса
		/// </summary>
		public event EventHandler<CultureChangeEventArgs> CultureChanged;

		/// <summary>
		/// Устанавливает язык интерфейса текущего потока и сообщает о смене
		/// </summary>
		/// <param name="code">Код языка, например "ru" или "en"</param>
		public void ChangeCulture(string code)
		{
			var culture = CultureInfo.GetCultureInfo(code);
			Thread.CurrentThread.CurrentUICulture = culture;

			var handler = CultureChanged;
			if (handler != null)
			{
				handler(this, new CultureChangeEventArgs(culture));
			}
		}
	}

	/// <summary>
	/// Аргументы события смены языка
	/// </summary>
	internal class CultureChangeEventArgs : EventArgs
	{
		public CultureChangeEventArgs(CultureInfo culture)
		{
			Culture = culture;
		}

		/// <summary>
		/// Новый язык интерфейса
		/// </summary>
		public CultureInfo Culture { get; private set; }
	}
}

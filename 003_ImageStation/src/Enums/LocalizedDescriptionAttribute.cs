using System.Globalization;
using ImageStation.Properties;
using License.Client;

namespace ImageStation.Enums
{
	/// <summary>
	/// Описание значения перечисления, взятое из ресурсов программы на текущем языке интерфейса
	/// </summary>
	internal class LocalizedDescriptionAttribute : EnumAttribute
	{
		/// <param name="resourceKey">Имя строки в ресурсах</param>
		public LocalizedDescriptionAttribute(string resourceKey)
		{
			// Язык передается явно: под Mono конструктор атрибута без него получает строки нейтрального языка.
			Name = Resources.ResourceManager.GetString(resourceKey, CultureInfo.CurrentUICulture);
		}
	}
}

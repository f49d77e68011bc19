using System.ComponentModel;

namespace ImageStation.Enums
{
	/// <summary>
	/// Настройка формата сохранения файлов
	/// </summary>
	public enum ImageTypeSettings
	{
		/// <summary>
		/// Неизвестный тип
		/// </summary>
		[Description("Не определен")]
		Unknown,
		/// <summary>
		/// Jpeg.
		/// </summary>
		[Description(".jpeg")]
		Jpeg,
		/// <summary>
		/// Tiff.
		/// </summary>
		[Description(".tiff")]
		Tiff,
		/// <summary>
		/// Paginal Tiff
		/// </summary>
		[Description("Многостраничный .tiff")]
		PaginalTiff,
		/// <summary>
		/// Pdf
		/// </summary>
		[Description(".pdf")]
		Pdf,
		/// <summary>
		/// Multipage Pdf
		/// </summary>
		[Description("Многостраничный Pdf")]
		MultipagePdf,
		/// <summary>
		/// Тип - массив байт.
		/// </summary>
		[Description("Массив байт")]
		Bytes
	}
}

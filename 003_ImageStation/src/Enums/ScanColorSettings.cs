namespace ImageStation.Enums
{
	/// <summary>
	/// Настройки цвета.
	/// </summary>
	public enum ScanColorSettings
	{
		/// <summary>
		/// Цветной.
		/// </summary>
		[LocalizedDescription("Color")]
		Color,
		/// <summary>
		/// Полутоновый.
		/// </summary>
		[LocalizedDescription("Gray")]
		Gray,
		/// <summary>
		/// Монохромный.
		/// </summary>
		[LocalizedDescription("BlackAndWhite")]
		BlackAndWhite,
		/// <summary>
		/// В тонах серого с фильтрацией шумов.
		/// </summary>
		[LocalizedDescription("GrayWithFilter")]
		GrayWithFilter
	}
}

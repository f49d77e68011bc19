namespace ImageStation.Enums
{
	/// <summary>
	/// Направление увеличения размера
	/// </summary>
	public enum DirectionDpiSettings
	{
		/// <summary>
		/// Фиксированный размер
		/// </summary>
		[LocalizedDescription("DirectionDpiAuto")]
		Auto,
		/// <summary>
		/// Только в сторону увеличения
		/// </summary>
		[LocalizedDescription("DirectionDpiUp")]
		Up,
		/// <summary>
		/// Только в сторону уменьшения
		/// </summary>
		[LocalizedDescription("DirectionDpiDown")]
		Down
	}
}

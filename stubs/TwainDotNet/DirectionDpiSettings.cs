// Stand-in for the scanner library (not served): the enum of the direction of DPI adjustment.
namespace Utilities
{
    /// <summary>
    /// Направление подгонки разрешения сканирования.
    /// </summary>
    public enum DirectionDpiSettings
    {
        Auto,
        Up,
        Down
    }
}

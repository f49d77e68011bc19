// Stand-in for the scanner library (not served): the window whose message loop drives a scan.
using System;

namespace TwainDotNet.Interfaces
{
    /// <summary>
    /// Окно, через очередь сообщений которого идёт сканирование.
    /// </summary>
    public interface IWindowsMessageHook
    {
        IntPtr WindowHandle { get; }
    }
}

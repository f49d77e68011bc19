// Stand-in for the scanner library (not served): the message hook on a Windows Forms window.
using System;
using TwainDotNet.Interfaces;

namespace TwainDotNet.WinForms
{
    public class WinFormsWindowMessageHook : IWindowsMessageHook
    {
        public WinFormsWindowMessageHook(IntPtr windowHandle)
        {
            WindowHandle = windowHandle;
        }

        public IntPtr WindowHandle { get; private set; }
    }
}

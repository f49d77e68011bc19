// Stand-in for the scanner library (not served): a hidden form that gives a message hook on its own window.
using System;
using System.Drawing;
using System.Windows.Forms;
using TwainDotNet.Interfaces;

namespace TwainDotNet.WinForms
{
    /// <summary>
    /// Скрытая форма: создаёт своё окно и передаёт setHook перехватчик сообщений этого окна.
    /// </summary>
    public class FormMessageHookWrapper : Form
    {
        public FormMessageHookWrapper(Action<IWindowsMessageHook> setHook)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(-10000, -10000);
            Size = new Size(1, 1);
            setHook(new WinFormsWindowMessageHook(Handle));
        }
    }
}

/*
 * Drives one scan session from command-line arguments of the form name=value, and reports progress
 * to standard output as semicolon-separated lines. On load, Run builds a ScanProcessor from the
 * arguments and hooks its transfer events. It then installs a message hook on this form's handle,
 * opens the scanner and starts scanning; if either step fails, it shows any error and closes the
 * form. Before and after each page it writes a line, then blocks reading one line from standard
 * input, which can stop the scan. The all-transfers event writes a final line and closes the form,
 * which ends the message loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TwainDotNet;
using TwainDotNet.Interfaces;
using TwainDotNet.Interfaces.Properties;
using TwainDotNet.WinForms;

namespace TwainWrapper
{
	internal class FormWrapper : Form
	{
		public ScanProcessor _scanProcessor;

		public string[] args;

		private string _tmpDirName = null;

		private Control _parentHandle;

		public FormWrapper(string[] a)
		{
			args = a;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			// Far off-screen, the window stays out of sight but still gets a real handle for the
			// message hook.
			Location = new Point(-10000, -10000);
			Size = new Size(20, 20);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Run();
		}

		public void Run()
		{
			_tmpDirName = null;
			_scanProcessor = StartAnalyze(args);
			if (_scanProcessor == null)
			{
				// Without arguments there is nothing to scan, and the hidden process ends.
				Close();
				return;
			}
			_scanProcessor.OnPostTransferEvent += OnPostTransfer;
			_scanProcessor.OnPostAllTransfersEvent += OnPostAllTransfer;
			_scanProcessor.OnBeforeTransferEvent += OnBeforeTransferEvent;
			// Invoke runs the dialog on the form's thread and blocks until the yes/no answer comes
			// back as a bool.
			_scanProcessor.CallBackRepeaterMessage = () => (bool)Invoke((Func<bool>)delegate
			{
				TopMost = true;
				TopLevel = true;
				try
				{
					Application.DoEvents();
					return MessageBox.Show(this, Resources.ScanRepeaterQuestion + "?", Resources.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
				}
				finally
				{
					TopMost = false;
				}
			});
			// The hook uses this form's handle, which exists by now because Run is called from
			// OnLoad.
			_scanProcessor.SetMessageHook(new WinFormsWindowMessageHook(base.Handle));
			if (!_scanProcessor.OpenScanner(fAllowDS: false))
			{
				if (!string.IsNullOrEmpty(_scanProcessor.ErrorMessage))
				{
					// When no Handle argument gave an owner, or it was 0, the message box is owned
					// by this form.
					MessageBox.Show((IWin32Window)_parentHandle ?? this, _scanProcessor.ErrorMessage, Resources.Warning);
				}
				Close();
			}
			else if (!_scanProcessor.BeginScanProcess(isUI: true))
			{
				if (!string.IsNullOrEmpty(_scanProcessor.ErrorMessage))
				{
					MessageBox.Show((IWin32Window)_parentHandle ?? this, _scanProcessor.ErrorMessage, Resources.Warning);
				}
				Close();
			}
			else
			{
				Hide();
			}
		}

		private void BreakScan()
		{
			// Blocks until the controlling process writes a line. A trimmed, case-insensitive
			// "HACK_closed" stops the scan; any other line, or end of input, lets it go on.
			string text = Console.ReadLine();
			if (!string.IsNullOrEmpty(text) && string.Compare(text.Trim(), "HACK_closed", ignoreCase: true) == 0)
			{
				_scanProcessor.BreakScan();
			}
			Hide();
		}

		private void OnBeforeTransferEvent(int countScaned)
		{
			if (_tmpDirName == null)
			{
				// Prepared once per run, and only if no TmpDir argument set a directory; Run
				// clears the name first.
				_tmpDirName = SaveHelperImageToTemp.PrepareTmpImagesDirectory(DeleteExist: false);
			}
			// For page count 3 this prints "OnBeforeTransferEvent;<dir>;3".
			Console.WriteLine("OnBeforeTransferEvent;" + _tmpDirName + ";" + countScaned);
			BreakScan();
		}

		private void OnPostTransfer(byte[] scan, string error, int countScaned)
		{
			// A page without image data is still reported, with an empty file name and its error.
			string text = string.Empty;
			if (scan != null)
			{
				text = SaveHelperImageToTemp.GenearateFileName(_tmpDirName, countScaned);
				SaveHelperImageToTemp.SaveToFile(text, scan);
			}
			Console.WriteLine("OnPostTransfer;" + text + ";" + error + ";" + countScaned);
			BreakScan();
		}

		private void OnPostAllTransfer(string errorString)
		{
			// BeginInvoke queues the output and Close on the form's thread without waiting, so the
			// event handler returns first.
			BeginInvoke((Action)delegate
			{
				Console.WriteLine("OnPostAllTransfer;" + errorString);
				Close();
			});
		}

		/// <summary>
		/// Unknown names are ignored. A value that does not parse makes Convert throw.
		/// </summary>
		private void SetParameterValue(ScanProcessor sp, string name, string value)
		{
			switch (name)
			{
			case "Color":
				sp.Color = (ScanProcessor.ScanColorSettings)Convert.ToInt32(value);
				break;
			case "Resolution":
				sp.Resolution = Convert.ToInt32(value);
				break;
			case "DefaultScannerName":
				sp.DefaultScannerName = value;
				break;
			case "SupportLogger":
				sp.SupportLogger = Convert.ToBoolean(value);
				break;
			case "SupportScanRepeater":
				sp.SupportScanRepeater = Convert.ToBoolean(value);
				break;
			case "Handle":
			{
				var handleValue = Convert.ToInt32(value);
					// A nonzero handle that belongs to no control in this process gives null from
					// FromHandle, so this form is used as the owner.
					_parentHandle = ((handleValue == 0) ? null : Control.FromHandle((IntPtr)handleValue));
				break;
			}
			case "Feeder":
				sp.Feeder = Convert.ToBoolean(value);
				break;
			case "UserLetterFormatter":
				sp.UserLetterFormatter = Convert.ToBoolean(value);
				break;
			case "ShowIndicator":
				sp.ShowIndicator = Convert.ToBoolean(value);
				break;
			case "ShowUI":
				sp.ShowUI = Convert.ToBoolean(value);
				break;
			case "Brightness":
				sp.Brightness = Convert.ToInt16(value);
				break;
			case "Contrast":
				sp.Contrast = Convert.ToInt16(value);
				break;
			case "EnableIsIsScanning":
				sp.EnableIsIsScanning = Convert.ToBoolean(value);
				break;
			case "TmpDir":
				if (!string.IsNullOrEmpty(value))
				{
					_tmpDirName = value;
				}
				break;
			}
		}

		public ScanProcessor StartAnalyze(string[] args)
		{
			if (args == null || args.Length == 0)
			{
				return null;
			}
			// Feeder on, indicator and driver UI off, unless the arguments say otherwise.
			ScanProcessor scanProcessor = new ScanProcessor();
			scanProcessor.Feeder = true;
			scanProcessor.ShowIndicator = false;
			scanProcessor.ShowUI = false;
			string[] array = args;
			foreach (string text in array)
			{
				// Only the first two parts are used, so "TmpDir=a=b" yields "a". An entry without
				// '=', or with an empty name or value, is skipped.
				string[] array2 = text.Split('=');
				if (array2.Length >= 2)
				{
					string name = array2[0];
					string value = array2[1];
					if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
					{
						SetParameterValue(scanProcessor, name, value);
					}
				}
			}
			return scanProcessor;
		}
	}
}

/*
 * A modal dialog that applies Hamma correction, grayscale binarization or an RGB range filter to
 * one image, with the original on the left and the result on the right. On load and on Reset, the
 * image's temp file is shown on the left and loaded into a working Bitmap held by the
 * ImageCorrection instance. Each processing button first copies the numeric controls into the
 * shared ProcessingSettings and then shows the working bitmap on the right. Saving writes the
 * settings to file and hands the bitmap to the ImageObject; Dispose releases that bitmap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CoreEngine;
using ImageControls.WinForms;
using ImageProcessing;
using ImageStation.Entities;
using ImageStation.Properties;

namespace ImageProcessingWin.Processing
{
	internal class ImageProcessForm : Form
	{

		#region Component and Properties

		private ImageCorrection _imageProcess;

		private ImageObject _imageObject;

		bool _isChanged = false;
		/// <summary>
		/// The setter changes the Save button only when the value actually changes, so before the
		/// first assignment the button keeps whatever state InitializeComponent left it in.
		/// </summary>
		bool IsChanged
		{
			get
			{
				return _isChanged;
			}
			set
			{
				if (value != _isChanged)
				{
					_isChanged = value;
					_saveButton.Enabled = value;
				}
			}
		}
		private readonly SettingsManager _settingsManager;

		private IContainer components;
		private SplitContainer splitContainer1;
		private ProgressBar prBarOverall;
		private Panel settingPanel;
		private Button btnProcess;
		private GroupBox groupBoxHamma;
		private Label label2;
		private Label label1;
		private Button btnHammaCorrection;
		private NumericUpDown whiteMaxNumUpDown;
		private NumericUpDown whiteMinNumUpDown;
		private GroupBox groupBox1;
		private Label label5;
		private Label label4;
		private Label label3;
		private Button buttonReset;
		private GroupBox groupBox2;
		private Label label6;
		private NumericUpDown nUpDownRmax;
		private NumericUpDown nUpDownRmin;
		private Label label7;
		private Label label8;
		private NumericUpDown nUpDownBmax;
		private NumericUpDown nUpDownBmin;
		private NumericUpDown nUpDownGmax;
		private NumericUpDown nUpDownGmin;
		private Label label9;
		private Button btnColorFilter;
		private Button _saveButton;
		private NumericUpDown _numUpDownHamma;
		private NumericUpDown _numUpDownC;
		private Button button1;
		private Label label10;
		private PreViewControl _preViewControlOriginal;
		private PreViewControl _preViewControlResult;

		#endregion

		#region Constructor and form events

		public ImageProcessForm(ImageObject imgToProcess, SettingsManager settings)
		{
			_settingsManager = settings;
			_imageObject = imgToProcess;

			InitializeComponent();

			// The three callbacks drive the progress bar. The first resets it to the range 1..max
			// and shows it, the second maps a zero-based step to the bar (cur 0 gives 1, cur max-1
			// gives max), and the third hides it.
			_imageProcess = new ImageCorrection((max) => {
				prBarOverall.Minimum = 1;
				prBarOverall.Value = 1;
				prBarOverall.Visible = true;
				prBarOverall.Maximum = max;
			}, (cur) => prBarOverall.Value = cur + 1, () => { prBarOverall.Visible = false; });

			// This must be assigned before FillFormFromSettings, which reads the color filter
			// ranges through _imageProcess.Settings and would throw if they were null.
			_imageProcess.Settings = _settingsManager.Settings.ProcessingSettings;

			FillFormFromSettings();

			splitContainer1.SplitterDistance = splitContainer1.Width / 2;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			ResetImage();
		}

		private void buttonReset_Click(object sender, EventArgs e)
		{
			ResetImage();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// The bitmap is handed over only after at least one processing step since the last
			// reset; otherwise the dialog just closes.
			if (_imageObject != null && IsChanged && _imageProcess.Image != null)
			{
				_settingsManager.SaveSettingToFile();

				DialogResult = DialogResult.OK;
				_imageObject.ReSaveTempOrOriginalImage((Image)_imageProcess.Image);
			}

			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// The working bitmap is the form's own; a saved result has been written out by now.
			if (disposing && _imageProcess != null && _imageProcess.Image != null)
			{
				_imageProcess.Image.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Private methods

		private void ResetImage()
		{
			if (_imageObject == null)
				return;

			try
			{
				_preViewControlOriginal.PictureBox.ImageLocation = _imageObject.CreateAndGetTempFileName(true);
				// The result preview may still be showing the working bitmap, so it is cleared
				// before that bitmap is disposed.
				_preViewControlResult.PictureBox.Image = null;

				if (_imageProcess.Image != null)
				{
					_imageProcess.Image.Dispose();
					_imageProcess.Image = null;
				}

				// Loaded from the file's bytes, which the bitmap keeps for its whole life.
				_imageProcess.Image = ImageHelper.LoadBitmap(_preViewControlOriginal.PictureBox.ImageLocation) as Bitmap;

				// A freshly loaded image counts as unchanged, which disables Save.
				IsChanged = false;
			}
			catch (Exception exception)
			{
				MessageBox.Show(this, exception.Message, Resources.Error, MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		private void FillFormFromSettings()
		{
			// Assigning Value throws ArgumentOutOfRangeException if the stored setting lies
			// outside the spinner's Minimum..Maximum range.
			_numUpDownC.Value = (decimal)_settingsManager.Settings.ProcessingSettings.C;
			_numUpDownHamma.Value = (decimal)_settingsManager.Settings.ProcessingSettings.Hamma;

			whiteMinNumUpDown.Value = Convert.ToDecimal(_settingsManager.Settings.ProcessingSettings.ColorWhiteMin);
			whiteMaxNumUpDown.Value = Convert.ToDecimal(_settingsManager.Settings.ProcessingSettings.ColorWhiteMax);

			nUpDownRmin.Value = _imageProcess.Settings.ColorFilterRedMin;
			nUpDownRmax.Value = _imageProcess.Settings.ColorFilterRedMax;
			nUpDownGmin.Value = _imageProcess.Settings.ColorFilterGreenMin;
			nUpDownGmax.Value = _imageProcess.Settings.ColorFilterGreenMax;
			nUpDownBmin.Value = _imageProcess.Settings.ColorFilterBlueMin;
			nUpDownBmax.Value = _imageProcess.Settings.ColorFilterBlueMax;

		}

		/// <summary>
		/// If no settings exist yet, a new object is created and attached to the settings manager,
		/// so a later SaveSettingToFile writes these values.
		/// </summary>
		private ProcessingSettings LoadSettingsFromForm()
		{
			if (_imageProcess.Settings == null)
			{
				_imageProcess.Settings = new ProcessingSettings();
				_settingsManager.Settings.ProcessingSettings = _imageProcess.Settings;
			}

			_imageProcess.Settings.C = Convert.ToDouble(_numUpDownC.Value);
			_imageProcess.Settings.Hamma = Convert.ToDouble(_numUpDownHamma.Value);
			// The white bounds are parsed from the control text. The spinners are limited to
			// 0..255, so the value fits a byte.
			_imageProcess.Settings.ColorWhiteMin = Convert.ToByte(whiteMinNumUpDown.Text);
			_imageProcess.Settings.ColorWhiteMax = Convert.ToByte(whiteMaxNumUpDown.Text);
			
			_imageProcess.Settings.ColorFilterRedMin = Convert.ToInt32(nUpDownRmin.Value);
			_imageProcess.Settings.ColorFilterRedMax = Convert.ToInt32(nUpDownRmax.Value);
			_imageProcess.Settings.ColorFilterGreenMin = Convert.ToInt32(nUpDownGmin.Value);
			_imageProcess.Settings.ColorFilterGreenMax = Convert.ToInt32(nUpDownGmax.Value);
			_imageProcess.Settings.ColorFilterBlueMin = Convert.ToInt32(nUpDownBmin.Value);
			_imageProcess.Settings.ColorFilterBlueMax = Convert.ToInt32(nUpDownBmax.Value);

			return _imageProcess.Settings;
		}

		#endregion

		#region Private Processing methods

		private void btnColorFilter_Click(object sender, EventArgs e)
		{
			// Row 0 is red, row 1 green and row 2 blue; column 0 holds the minimum and column 1
			// the maximum. With the designer defaults, the red row is 221..255.
			var scope = new int[3, 2];

			scope[0, 0] = Convert.ToByte(nUpDownRmin.Value);
			scope[0, 1] = Convert.ToByte(nUpDownRmax.Value);
			scope[1, 0] = Convert.ToByte(nUpDownGmin.Value);
			scope[1, 1] = Convert.ToByte(nUpDownGmax.Value);
			scope[2, 0] = Convert.ToByte(nUpDownBmin.Value);
			scope[2, 1] = Convert.ToByte(nUpDownBmax.Value);

			ColorFilter(scope);
		}

		private void btnHammaCorrection_Click(object sender, EventArgs e)
		{
			if (_imageObject == null)
				return;

			LoadSettingsFromForm();

			_imageProcess.HammaCorrection();

			_preViewControlResult.PictureBox.Image = _imageProcess.Image;

			IsChanged = true;
		}

		private void btnProcess_Click(object sender, EventArgs e)
		{
			if (_imageObject == null)
				return;

			LoadSettingsFromForm();

			// Grayscale conversion runs before binarization on the same working image.
			_imageProcess.ToGrayScale();

			_imageProcess.DoBinarization();

			_preViewControlResult.PictureBox.Image = _imageProcess.Image;

			IsChanged = true;
		}

		private void ColorFilter(int[,] scope)
		{
			if (_imageObject == null)
				return;

			// This call only stores the ranges into the settings so that they are saved; the
			// filter itself receives them through scope.
			LoadSettingsFromForm();

			Processor proc = new Processor();

			proc.ColorFilter(_imageProcess.Image, scope, null, null, null);

			_preViewControlResult.PictureBox.Image = _imageProcess.Image;

			IsChanged = true;
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// The Hamma spinner steps by 0.1, starts at 1.0 and accepts negative values, while the C
		/// spinner keeps a minimum of 0. Both show two decimal places.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ImageProcessForm));
			splitContainer1 = new SplitContainer();
			_preViewControlOriginal = new PreViewControl();
			_preViewControlResult = new PreViewControl();
			prBarOverall = new ProgressBar();
			settingPanel = new Panel();
			groupBox2 = new GroupBox();
			btnColorFilter = new Button();
			nUpDownBmax = new NumericUpDown();
			nUpDownBmin = new NumericUpDown();
			nUpDownGmax = new NumericUpDown();
			nUpDownGmin = new NumericUpDown();
			label9 = new Label();
			nUpDownRmax = new NumericUpDown();
			label6 = new Label();
			nUpDownRmin = new NumericUpDown();
			label7 = new Label();
			label8 = new Label();
			groupBox1 = new GroupBox();
			label5 = new Label();
			whiteMaxNumUpDown = new NumericUpDown();
			whiteMinNumUpDown = new NumericUpDown();
			btnProcess = new Button();
			label4 = new Label();
			label3 = new Label();
			buttonReset = new Button();
			groupBoxHamma = new GroupBox();
			_numUpDownHamma = new NumericUpDown();
			_numUpDownC = new NumericUpDown();
			label2 = new Label();
			label1 = new Label();
			btnHammaCorrection = new Button();
			_saveButton = new Button();
			button1 = new Button();
			label10 = new Label();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			settingPanel.SuspendLayout();
			groupBox2.SuspendLayout();
			((ISupportInitialize)nUpDownBmax).BeginInit();
			((ISupportInitialize)nUpDownBmin).BeginInit();
			((ISupportInitialize)nUpDownGmax).BeginInit();
			((ISupportInitialize)nUpDownGmin).BeginInit();
			((ISupportInitialize)nUpDownRmax).BeginInit();
			((ISupportInitialize)nUpDownRmin).BeginInit();
			groupBox1.SuspendLayout();
			((ISupportInitialize)whiteMaxNumUpDown).BeginInit();
			((ISupportInitialize)whiteMinNumUpDown).BeginInit();
			groupBoxHamma.SuspendLayout();
			((ISupportInitialize)_numUpDownHamma).BeginInit();
			((ISupportInitialize)_numUpDownC).BeginInit();
			SuspendLayout();
			// 
			// splitContainer1
			// 
			resources.ApplyResources(splitContainer1, "splitContainer1");
			splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			resources.ApplyResources(splitContainer1.Panel1, "splitContainer1.Panel1");
			splitContainer1.Panel1.Controls.Add(_preViewControlOriginal);
			// 
			// splitContainer1.Panel2
			// 
			resources.ApplyResources(splitContainer1.Panel2, "splitContainer1.Panel2");
			splitContainer1.Panel2.Controls.Add(_preViewControlResult);
			// 
			// _preViewControlOriginal
			// 
			resources.ApplyResources(_preViewControlOriginal, "_preViewControlOriginal");
			_preViewControlOriginal.CurImage = null;
			_preViewControlOriginal.Name = "_preViewControlOriginal";
			_preViewControlOriginal.ShowInfoPanel = false;
			_preViewControlOriginal.ShowWaitingImage = false;
			_preViewControlOriginal.SupportMouseWheelZooming = true;
			_preViewControlOriginal.SupportZoomAndMouse = true;
			// 
			// _preViewControlResult
			// 
			resources.ApplyResources(_preViewControlResult, "_preViewControlResult");
			_preViewControlResult.CurImage = null;
			_preViewControlResult.Name = "_preViewControlResult";
			_preViewControlResult.ShowInfoPanel = false;
			_preViewControlResult.ShowWaitingImage = false;
			_preViewControlResult.SupportMouseWheelZooming = true;
			_preViewControlResult.SupportZoomAndMouse = true;
			// 
			// prBarOverall
			// 
			resources.ApplyResources(prBarOverall, "prBarOverall");
			prBarOverall.Name = "prBarOverall";
			// 
			// settingPanel
			// 
			resources.ApplyResources(settingPanel, "settingPanel");
			settingPanel.Controls.Add(groupBox2);
			settingPanel.Controls.Add(groupBox1);
			settingPanel.Controls.Add(buttonReset);
			settingPanel.Controls.Add(groupBoxHamma);
			settingPanel.Name = "settingPanel";
			// 
			// groupBox2
			// 
			resources.ApplyResources(groupBox2, "groupBox2");
			groupBox2.Controls.Add(btnColorFilter);
			groupBox2.Controls.Add(nUpDownBmax);
			groupBox2.Controls.Add(nUpDownBmin);
			groupBox2.Controls.Add(nUpDownGmax);
			groupBox2.Controls.Add(nUpDownGmin);
			groupBox2.Controls.Add(label9);
			groupBox2.Controls.Add(nUpDownRmax);
			groupBox2.Controls.Add(label6);
			groupBox2.Controls.Add(nUpDownRmin);
			groupBox2.Controls.Add(label7);
			groupBox2.Controls.Add(label8);
			groupBox2.Name = "groupBox2";
			groupBox2.TabStop = false;
			// 
			// btnColorFilter
			// 
			resources.ApplyResources(btnColorFilter, "btnColorFilter");
			btnColorFilter.Name = "btnColorFilter";
			btnColorFilter.UseVisualStyleBackColor = true;
			btnColorFilter.Click += new EventHandler(btnColorFilter_Click);
			// 
			// nUpDownBmax
			// 
			resources.ApplyResources(nUpDownBmax, "nUpDownBmax");
			nUpDownBmax.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
			nUpDownBmax.Name = "nUpDownBmax";
			nUpDownBmax.Value = new decimal(new int[] { 254, 0, 0, 0 });
			// 
			// nUpDownBmin
			// 
			resources.ApplyResources(nUpDownBmin, "nUpDownBmin");
			nUpDownBmin.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
			nUpDownBmin.Name = "nUpDownBmin";
			nUpDownBmin.Value = new decimal(new int[] { 201, 0, 0, 0 });
			// 
			// nUpDownGmax
			// 
			resources.ApplyResources(nUpDownGmax, "nUpDownGmax");
			nUpDownGmax.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
			nUpDownGmax.Name = "nUpDownGmax";
			nUpDownGmax.Value = new decimal(new int[] { 255, 0, 0, 0 });
			// 
			// nUpDownGmin
			// 
			resources.ApplyResources(nUpDownGmin, "nUpDownGmin");
			nUpDownGmin.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
			nUpDownGmin.Name = "nUpDownGmin";
			nUpDownGmin.Value = new decimal(new int[] { 208, 0, 0, 0 });
			// 
			// label9
			// 
			resources.ApplyResources(label9, "label9");
			label9.Name = "label9";
			// 
			// nUpDownRmax
			// 
			resources.ApplyResources(nUpDownRmax, "nUpDownRmax");
			nUpDownRmax.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
			nUpDownRmax.Name = "nUpDownRmax";
			nUpDownRmax.Value = new decimal(new int[] { 255, 0, 0, 0 });
			// 
			// label6
			// 
			resources.ApplyResources(label6, "label6");
			label6.Name = "label6";
			// 
			// nUpDownRmin
			// 
			resources.ApplyResources(nUpDownRmin, "nUpDownRmin");
			nUpDownRmin.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
			nUpDownRmin.Name = "nUpDownRmin";
			nUpDownRmin.Value = new decimal(new int[] { 221, 0, 0, 0 });
			// 
			// label7
			// 
			resources.ApplyResources(label7, "label7");
			label7.Name = "label7";
			// 
			// label8
			// 
			resources.ApplyResources(label8, "label8");
			label8.Name = "label8";
			// 
			// groupBox1
			// 
			resources.ApplyResources(groupBox1, "groupBox1");
			groupBox1.Controls.Add(label5);
			groupBox1.Controls.Add(whiteMaxNumUpDown);
			groupBox1.Controls.Add(whiteMinNumUpDown);
			groupBox1.Controls.Add(btnProcess);
			groupBox1.Controls.Add(label4);
			groupBox1.Controls.Add(label3);
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// 
			// label5
			// 
			resources.ApplyResources(label5, "label5");
			label5.Name = "label5";
			// 
			// whiteMaxNumUpDown
			// 
			resources.ApplyResources(whiteMaxNumUpDown, "whiteMaxNumUpDown");
			whiteMaxNumUpDown.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
			whiteMaxNumUpDown.Name = "whiteMaxNumUpDown";
			whiteMaxNumUpDown.Value = new decimal(new int[] { 255, 0, 0, 0 });
			// 
			// whiteMinNumUpDown
			// 
			resources.ApplyResources(whiteMinNumUpDown, "whiteMinNumUpDown");
			whiteMinNumUpDown.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
			whiteMinNumUpDown.Name = "whiteMinNumUpDown";
			whiteMinNumUpDown.Value = new decimal(new int[] { 135, 0, 0, 0 });
			// 
			// btnProcess
			// 
			resources.ApplyResources(btnProcess, "btnProcess");
			btnProcess.BackColor = SystemColors.Control;
			btnProcess.Name = "btnProcess";
			btnProcess.UseVisualStyleBackColor = false;
			btnProcess.Click += new EventHandler(btnProcess_Click);
			// 
			// label4
			// 
			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";
			// 
			// label3
			// 
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			// 
			// buttonReset
			// 
			resources.ApplyResources(buttonReset, "buttonReset");
			buttonReset.Name = "buttonReset";
			buttonReset.UseVisualStyleBackColor = true;
			buttonReset.Click += new EventHandler(buttonReset_Click);
			// 
			// groupBoxHamma
			// 
			resources.ApplyResources(groupBoxHamma, "groupBoxHamma");
			groupBoxHamma.Controls.Add(_numUpDownHamma);
			groupBoxHamma.Controls.Add(_numUpDownC);
			groupBoxHamma.Controls.Add(label2);
			groupBoxHamma.Controls.Add(label1);
			groupBoxHamma.Controls.Add(btnHammaCorrection);
			groupBoxHamma.Name = "groupBoxHamma";
			groupBoxHamma.TabStop = false;
			// 
			// _numUpDownHamma
			// 
			resources.ApplyResources(_numUpDownHamma, "_numUpDownHamma");
			_numUpDownHamma.DecimalPlaces = 2;
			_numUpDownHamma.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
			_numUpDownHamma.Minimum = new decimal(new int[] { 100, 0, 0, int.MinValue });
			_numUpDownHamma.Name = "_numUpDownHamma";
			_numUpDownHamma.Value = new decimal(new int[] { 10, 0, 0, 65536 });
			// 
			// _numUpDownC
			// 
			resources.ApplyResources(_numUpDownC, "_numUpDownC");
			_numUpDownC.DecimalPlaces = 2;
			_numUpDownC.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
			_numUpDownC.Name = "_numUpDownC";
			_numUpDownC.Value = new decimal(new int[] { 10, 0, 0, 65536 });
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// btnHammaCorrection
			// 
			resources.ApplyResources(btnHammaCorrection, "btnHammaCorrection");
			btnHammaCorrection.Name = "btnHammaCorrection";
			btnHammaCorrection.UseVisualStyleBackColor = true;
			btnHammaCorrection.Click += new EventHandler(btnHammaCorrection_Click);
			// 
			// _saveButton
			// 
			resources.ApplyResources(_saveButton, "_saveButton");
			_saveButton.DialogResult = DialogResult.OK;
			_saveButton.Name = "_saveButton";
			_saveButton.UseVisualStyleBackColor = true;
			_saveButton.Click += new EventHandler(btnOK_Click);
			// 
			// button1
			// 
			resources.ApplyResources(button1, "button1");
			button1.DialogResult = DialogResult.Cancel;
			button1.Name = "button1";
			button1.UseVisualStyleBackColor = true;
			// 
			// label10
			// 
			resources.ApplyResources(label10, "label10");
			label10.BorderStyle = BorderStyle.Fixed3D;
			label10.Name = "label10";
			// 
			// ImageProcessForm
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(label10);
			Controls.Add(button1);
			Controls.Add(_saveButton);
			Controls.Add(settingPanel);
			Controls.Add(prBarOverall);
			Controls.Add(splitContainer1);
			MinimizeBox = false;
			Name = "ImageProcessForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			splitContainer1.ResumeLayout(false);
			settingPanel.ResumeLayout(false);
			groupBox2.ResumeLayout(false);
			groupBox2.PerformLayout();
			((ISupportInitialize)nUpDownBmax).EndInit();
			((ISupportInitialize)nUpDownBmin).EndInit();
			((ISupportInitialize)nUpDownGmax).EndInit();
			((ISupportInitialize)nUpDownGmin).EndInit();
			((ISupportInitialize)nUpDownRmax).EndInit();
			((ISupportInitialize)nUpDownRmin).EndInit();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			((ISupportInitialize)whiteMaxNumUpDown).EndInit();
			((ISupportInitialize)whiteMinNumUpDown).EndInit();
			groupBoxHamma.ResumeLayout(false);
			groupBoxHamma.PerformLayout();
			((ISupportInitialize)_numUpDownHamma).EndInit();
			((ISupportInitialize)_numUpDownC).EndInit();
			ResumeLayout(false);
		}

		#endregion

	}
}

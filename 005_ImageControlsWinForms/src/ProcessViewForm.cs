/*
 * A dialog that pairs a thumbnail control with a PreViewControl under one ImageObjectManager,
 * lists TWAIN scanners in a toolbar combo box and shows the number of loaded images in the status
 * bar. The scan and recognise buttons check their input and then call delegates set by the caller;
 * the form does no scanning or recognition itself. A true result from RecognitionExecute closes
 * the form with DialogResult.OK.
 */
namespace ImageControls.WinForms
{
	using System;
    using System.Collections.Generic;
    using System.ComponentModel;
	using System.Windows.Forms;
	using CoreEngine;
	using CoreEngine.ImageControls;
	using CoreEngine.Scan;

	public class ProcessViewForm : System.Windows.Forms.Form
	{
		private readonly ImageObjectManager imageManager;

		/// <summary>
		/// Действие при сканировании
		/// </summary>
		public Action<string, ImageObjectManager> ScanExecute;

		/// <summary>
		/// Действие при распознавании
		/// </summary>
		public Func<ImageObjectManager, bool> RecognitionExecute;

		private IContainer components;
		private SplitContainer splitContainer;
		private MiniPreViewControl miniPreViewControl;
		private PreViewControl preViewControl;
		private ToolStrip toolBar;
		private ToolStripLabel toolScanerLabel;
		private ToolStripComboBox toolScanComboBox;
		private ToolStripButton toolScanButton;
		private ToolStripSeparator toolStripSeparator12;
		private ToolStripButton toolRecognitionButton;
		private StatusStrip statusStrip;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private ToolStripStatusLabel toolStripStatusLabel2;

		public ProcessViewForm()
		{
			this.InitializeComponent();

			this.imageManager = new ImageObjectManager();
			// InitializeComponent gives each control its own separate manager; this one is created
			// afterwards and linked to both controls through ControlsManager.
			this.imageManager.SetControlManager(new ControlsManager(this.miniPreViewControl, this.preViewControl));
            this.imageManager.OwnerPtr = this.Handle;
            this.imageManager.ScrollOnAddedItem = true;

			this.BindScannerListComboBox();
			// The count updates only when the manager raises its images-added event.
			this.imageManager.OnImagesAddedEvent += this.UpdateImagesCountStatus;
		}

        private void UpdateImagesCountStatus()
        {
            this.toolStripStatusLabel2.Text = this.imageManager.ImageCollection.Count.ToString();
        }

        private void BindScannerListComboBox()
		{
			Scanner scanManager = new Scanner(false);

			//Сканеры
			this.toolScanComboBox.Items.AddRange(scanManager.GetTwainScannerList());

			// The first scanner is preselected when any are found.
			if (this.toolScanComboBox.Items.Count > 0)
			{
				this.toolScanComboBox.SelectedIndex = 0;
			}
		}

		private void toolScanButton_Click(object sender, EventArgs e)
		{
			// A missing selection or a non-string item yields null, which triggers the message.
			string scanName = this.toolScanComboBox.SelectedItem as string;

			if (string.IsNullOrEmpty(scanName))
			{
				MessageBox.Show(this, @"Не выбран сканер", @"Сообщение",
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			
			// With no delegate assigned the click does nothing.
			if (this.ScanExecute != null)
			{
				this.ScanExecute(scanName, this.imageManager);
			}			
		}

		private void toolRecognitionButton_Click(object sender, EventArgs e)
		{
			if (this.imageManager.ImageCollection.Count == 0)
			{
				MessageBox.Show(this, @"Нет изображений для отправки на распознавание", @"Сообщение",
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}

            if (this.RecognitionExecute != null)
			{
				// A false result leaves the form open.
				if (this.RecognitionExecute(this.imageManager))
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
		}

		#region Windows Form Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			CoreEngine.ImageObjectManager imageObjectManager1 = new CoreEngine.ImageObjectManager();
			CoreEngine.ImageObjectManager imageObjectManager2 = new CoreEngine.ImageObjectManager();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcessViewForm));
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.miniPreViewControl = new MiniPreViewControl();
			this.preViewControl = new PreViewControl();
			this.toolBar = new System.Windows.Forms.ToolStrip();
			this.toolScanerLabel = new System.Windows.Forms.ToolStripLabel();
			this.toolScanComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.toolScanButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
			this.toolRecognitionButton = new System.Windows.Forms.ToolStripButton();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.toolBar.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer.Location = new System.Drawing.Point(0, 32);
			this.splitContainer.Name = "splitContainer";
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.miniPreViewControl);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.preViewControl);
			this.splitContainer.Size = new System.Drawing.Size(972, 540);
			this.splitContainer.SplitterDistance = 252;
			this.splitContainer.TabIndex = 4;
			// 
			// miniPreViewControl
			// 
			this.miniPreViewControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.miniPreViewControl.ImageSize = new System.Drawing.Size(100, 100);
			imageObjectManager1.MiniPreViewCtrl = this.miniPreViewControl;
			imageObjectManager1.PreViewCtrl = null;
			this.miniPreViewControl.ImageManager = imageObjectManager1;
			this.miniPreViewControl.Location = new System.Drawing.Point(0, 0);
			this.miniPreViewControl.Name = "miniPreViewControl";
			this.miniPreViewControl.Size = new System.Drawing.Size(252, 540);
			this.miniPreViewControl.TabIndex = 0;
			// 
			// preViewControl
			// 
			this.preViewControl.CurImage = null;
			this.preViewControl.Dock = System.Windows.Forms.DockStyle.Fill;
			imageObjectManager2.MiniPreViewCtrl = null;
			imageObjectManager2.PreViewCtrl = this.preViewControl;
			this.preViewControl.ImageManager = imageObjectManager2;
			this.preViewControl.Location = new System.Drawing.Point(0, 0);
			this.preViewControl.Name = "preViewControl";
			this.preViewControl.Size = new System.Drawing.Size(716, 540);
			this.preViewControl.TabIndex = 0;
			// 
			// toolBar
			// 
			this.toolBar.AutoSize = false;
			this.toolBar.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolScanerLabel,
			this.toolScanComboBox,
			this.toolScanButton,
			this.toolStripSeparator12,
			this.toolRecognitionButton});
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.Size = new System.Drawing.Size(972, 32);
			this.toolBar.TabIndex = 23;
			this.toolBar.Text = "toolStrip1";
			// 
			// toolScanerLabel
			// 
			this.toolScanerLabel.Name = "toolScanerLabel";
			this.toolScanerLabel.Size = new System.Drawing.Size(50, 29);
			this.toolScanerLabel.Text = "Сканер:";
			// 
			// toolScanComboBox
			// 
			this.toolScanComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.toolScanComboBox.Name = "toolScanComboBox";
			this.toolScanComboBox.Size = new System.Drawing.Size(200, 32);
			// 
			// toolScanButton
			// 
			this.toolScanButton.Image = ((System.Drawing.Image)(resources.GetObject("toolScanButton.Image")));
			this.toolScanButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolScanButton.Name = "toolScanButton";
			this.toolScanButton.Size = new System.Drawing.Size(106, 29);
			this.toolScanButton.Text = "Сканировать";
			this.toolScanButton.Click += new System.EventHandler(this.toolScanButton_Click);
			// 
			// toolStripSeparator12
			// 
			this.toolStripSeparator12.AutoSize = false;
			this.toolStripSeparator12.Name = "toolStripSeparator12";
			this.toolStripSeparator12.Padding = new System.Windows.Forms.Padding(20, 0, 20, 0);
			this.toolStripSeparator12.Size = new System.Drawing.Size(30, 32);
			// 
			// toolRecognitionButton
			// 
			this.toolRecognitionButton.Image = ((System.Drawing.Image)(resources.GetObject("toolRecognitionButton.Image")));
			this.toolRecognitionButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolRecognitionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolRecognitionButton.Name = "toolRecognitionButton";
			this.toolRecognitionButton.Size = new System.Drawing.Size(97, 29);
			this.toolRecognitionButton.Text = "Распознать всё";
			this.toolRecognitionButton.Click += new System.EventHandler(this.toolRecognitionButton_Click);
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripStatusLabel1,
			this.toolStripStatusLabel2});
			this.statusStrip.Location = new System.Drawing.Point(0, 550);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(972, 22);
			this.statusStrip.TabIndex = 24;
			this.statusStrip.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(148, 17);
			this.toolStripStatusLabel1.Text = "Загружено изображений:";
			// 
			// toolStripStatusLabel2
			// 
			this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
			this.toolStripStatusLabel2.Size = new System.Drawing.Size(13, 17);
			this.toolStripStatusLabel2.Text = "0";
			// 
			// ProcessViewForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(972, 572);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.toolBar);
			this.Name = "ProcessViewForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Сканирование и распознавание";
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.toolBar.ResumeLayout(false);
			this.toolBar.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}

namespace ImageStation
{
    partial class SettingsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tabSettingsControl = new System.Windows.Forms.TabControl();
            this.tabScanOptions = new System.Windows.Forms.TabPage();
            this.label2 = new System.Windows.Forms.Label();
            this._scannerComboBox = new System.Windows.Forms.ComboBox();
            this.grpScanOptions = new System.Windows.Forms.GroupBox();
            this._numUpDownDPI = new System.Windows.Forms.NumericUpDown();
            this.lblColor = new System.Windows.Forms.Label();
            this._comboBoxColor = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._tabAdvancedSettings = new System.Windows.Forms.TabPage();
            this._groupBoxLanguageSwitcher = new System.Windows.Forms.GroupBox();
            this._radioBtnEnglishLang = new System.Windows.Forms.RadioButton();
            this._radioBtnRussianLang = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._numUpDownBrightness = new System.Windows.Forms.NumericUpDown();
            this._lblBrightness = new System.Windows.Forms.Label();
            this._comboBoxDirectionDPI = new System.Windows.Forms.ComboBox();
            this._lblDirectionDPI = new System.Windows.Forms.Label();
            this._chkSupportLogger = new System.Windows.Forms.CheckBox();
            this._chkUseScannerSettings = new System.Windows.Forms.CheckBox();
            this._chkUseDocumentFeeder = new System.Windows.Forms.CheckBox();
            this._chkShowUI = new System.Windows.Forms.CheckBox();
            this._chkShowIndicator = new System.Windows.Forms.CheckBox();
            this._chkSupportScanRepeater = new System.Windows.Forms.CheckBox();
            this.tabSettingsControl.SuspendLayout();
            this.tabScanOptions.SuspendLayout();
            this.grpScanOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numUpDownDPI)).BeginInit();
            this._tabAdvancedSettings.SuspendLayout();
            this._groupBoxLanguageSwitcher.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numUpDownBrightness)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.Name = "btnSave";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSaveClick);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancelClick);
            // 
            // tabSettingsControl
            // 
            resources.ApplyResources(this.tabSettingsControl, "tabSettingsControl");
            this.tabSettingsControl.Controls.Add(this.tabScanOptions);
            this.tabSettingsControl.Controls.Add(this._tabAdvancedSettings);
            this.tabSettingsControl.Name = "tabSettingsControl";
            this.tabSettingsControl.SelectedIndex = 0;
            // 
            // tabScanOptions
            // 
            this.tabScanOptions.Controls.Add(this.label2);
            this.tabScanOptions.Controls.Add(this._scannerComboBox);
            this.tabScanOptions.Controls.Add(this.grpScanOptions);
            resources.ApplyResources(this.tabScanOptions, "tabScanOptions");
            this.tabScanOptions.Name = "tabScanOptions";
            this.tabScanOptions.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _scannerComboBox
            // 
            resources.ApplyResources(this._scannerComboBox, "_scannerComboBox");
            this._scannerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._scannerComboBox.FormattingEnabled = true;
            this._scannerComboBox.Name = "_scannerComboBox";
            this._scannerComboBox.SelectedIndexChanged += new System.EventHandler(this.DataChanged);
            // 
            // grpScanOptions
            // 
            resources.ApplyResources(this.grpScanOptions, "grpScanOptions");
            this.grpScanOptions.Controls.Add(this._numUpDownDPI);
            this.grpScanOptions.Controls.Add(this.lblColor);
            this.grpScanOptions.Controls.Add(this._comboBoxColor);
            this.grpScanOptions.Controls.Add(this.label1);
            this.grpScanOptions.Name = "grpScanOptions";
            this.grpScanOptions.TabStop = false;
            // 
            // _numUpDownDPI
            // 
            this._numUpDownDPI.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            resources.ApplyResources(this._numUpDownDPI, "_numUpDownDPI");
            this._numUpDownDPI.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._numUpDownDPI.Name = "_numUpDownDPI";
            this._numUpDownDPI.ValueChanged += new System.EventHandler(this.DataChanged);
            // 
            // lblColor
            // 
            resources.ApplyResources(this.lblColor, "lblColor");
            this.lblColor.Name = "lblColor";
            // 
            // _comboBoxColor
            // 
            this._comboBoxColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxColor.FormattingEnabled = true;
            this._comboBoxColor.Items.AddRange(new object[] {
            resources.GetString("_comboBoxColor.Items"),
            resources.GetString("_comboBoxColor.Items1"),
            resources.GetString("_comboBoxColor.Items2"),
            resources.GetString("_comboBoxColor.Items3")});
            resources.ApplyResources(this._comboBoxColor, "_comboBoxColor");
            this._comboBoxColor.Name = "_comboBoxColor";
            this._comboBoxColor.SelectedIndexChanged += new System.EventHandler(this.DataChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _tabAdvancedSettings
            // 
            this._tabAdvancedSettings.Controls.Add(this._groupBoxLanguageSwitcher);
            this._tabAdvancedSettings.Controls.Add(this.groupBox1);
            resources.ApplyResources(this._tabAdvancedSettings, "_tabAdvancedSettings");
            this._tabAdvancedSettings.Name = "_tabAdvancedSettings";
            this._tabAdvancedSettings.UseVisualStyleBackColor = true;
            // 
            // _groupBoxLanguageSwitcher
            // 
            resources.ApplyResources(this._groupBoxLanguageSwitcher, "_groupBoxLanguageSwitcher");
            this._groupBoxLanguageSwitcher.Controls.Add(this._radioBtnEnglishLang);
            this._groupBoxLanguageSwitcher.Controls.Add(this._radioBtnRussianLang);
            this._groupBoxLanguageSwitcher.Name = "_groupBoxLanguageSwitcher";
            this._groupBoxLanguageSwitcher.TabStop = false;
            // 
            // _radioBtnEnglishLang
            // 
            resources.ApplyResources(this._radioBtnEnglishLang, "_radioBtnEnglishLang");
            this._radioBtnEnglishLang.Name = "_radioBtnEnglishLang";
            this._radioBtnEnglishLang.TabStop = true;
            this._radioBtnEnglishLang.Tag = "en";
            this._radioBtnEnglishLang.UseVisualStyleBackColor = true;
            this._radioBtnEnglishLang.CheckedChanged += new System.EventHandler(this._radioBtnEnglishLang_CheckedChanged);
            // 
            // _radioBtnRussianLang
            // 
            resources.ApplyResources(this._radioBtnRussianLang, "_radioBtnRussianLang");
            this._radioBtnRussianLang.Name = "_radioBtnRussianLang";
            this._radioBtnRussianLang.TabStop = true;
            this._radioBtnRussianLang.Tag = "ru";
            this._radioBtnRussianLang.UseVisualStyleBackColor = true;
            this._radioBtnRussianLang.CheckedChanged += new System.EventHandler(this._radioBtnRussianLang_CheckedChanged);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this._numUpDownBrightness);
            this.groupBox1.Controls.Add(this._lblBrightness);
            this.groupBox1.Controls.Add(this._comboBoxDirectionDPI);
            this.groupBox1.Controls.Add(this._lblDirectionDPI);
            this.groupBox1.Controls.Add(this._chkSupportLogger);
            this.groupBox1.Controls.Add(this._chkUseScannerSettings);
            this.groupBox1.Controls.Add(this._chkUseDocumentFeeder);
            this.groupBox1.Controls.Add(this._chkShowUI);
            this.groupBox1.Controls.Add(this._chkShowIndicator);
            this.groupBox1.Controls.Add(this._chkSupportScanRepeater);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // _numUpDownBrightness
            // 
            this._numUpDownBrightness.Increment = new decimal(new int[] {
            50,
            0,
            0,
            0});
            resources.ApplyResources(this._numUpDownBrightness, "_numUpDownBrightness");
            this._numUpDownBrightness.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._numUpDownBrightness.Name = "_numUpDownBrightness";
            this._numUpDownBrightness.ValueChanged += new System.EventHandler(this.DataChanged);
            // 
            // _lblBrightness
            // 
            resources.ApplyResources(this._lblBrightness, "_lblBrightness");
            this._lblBrightness.Name = "_lblBrightness";
            // 
            // _comboBoxDirectionDPI
            // 
            this._comboBoxDirectionDPI.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxDirectionDPI.FormattingEnabled = true;
            resources.ApplyResources(this._comboBoxDirectionDPI, "_comboBoxDirectionDPI");
            this._comboBoxDirectionDPI.Name = "_comboBoxDirectionDPI";
            this._comboBoxDirectionDPI.SelectedIndexChanged += new System.EventHandler(this.DataChanged);
            // 
            // _lblDirectionDPI
            // 
            resources.ApplyResources(this._lblDirectionDPI, "_lblDirectionDPI");
            this._lblDirectionDPI.Name = "_lblDirectionDPI";
            // 
            // _chkSupportLogger
            // 
            resources.ApplyResources(this._chkSupportLogger, "_chkSupportLogger");
            this._chkSupportLogger.Name = "_chkSupportLogger";
            this._chkSupportLogger.UseVisualStyleBackColor = true;
            this._chkSupportLogger.CheckedChanged += new System.EventHandler(this.DataChanged);
            // 
            // _chkUseScannerSettings
            // 
            resources.ApplyResources(this._chkUseScannerSettings, "_chkUseScannerSettings");
            this._chkUseScannerSettings.Name = "_chkUseScannerSettings";
            this._chkUseScannerSettings.UseVisualStyleBackColor = true;
            this._chkUseScannerSettings.CheckedChanged += new System.EventHandler(this.DataChanged);
            // 
            // _chkUseDocumentFeeder
            // 
            resources.ApplyResources(this._chkUseDocumentFeeder, "_chkUseDocumentFeeder");
            this._chkUseDocumentFeeder.Name = "_chkUseDocumentFeeder";
            this._chkUseDocumentFeeder.UseVisualStyleBackColor = true;
            this._chkUseDocumentFeeder.CheckedChanged += new System.EventHandler(this.DataChanged);
            // 
            // _chkShowUI
            // 
            resources.ApplyResources(this._chkShowUI, "_chkShowUI");
            this._chkShowUI.Name = "_chkShowUI";
            this._chkShowUI.UseVisualStyleBackColor = true;
            this._chkShowUI.CheckedChanged += new System.EventHandler(this.DataChanged);
            // 
            // _chkShowIndicator
            // 
            resources.ApplyResources(this._chkShowIndicator, "_chkShowIndicator");
            this._chkShowIndicator.Name = "_chkShowIndicator";
            this._chkShowIndicator.UseVisualStyleBackColor = true;
            this._chkShowIndicator.CheckedChanged += new System.EventHandler(this.DataChanged);
            // 
            // _chkSupportScanRepeater
            // 
            resources.ApplyResources(this._chkSupportScanRepeater, "_chkSupportScanRepeater");
            this._chkSupportScanRepeater.Name = "_chkSupportScanRepeater";
            this._chkSupportScanRepeater.UseVisualStyleBackColor = true;
            this._chkSupportScanRepeater.CheckedChanged += new System.EventHandler(this.DataChanged);
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.btnSave;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tabSettingsControl);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.tabSettingsControl.ResumeLayout(false);
            this.tabScanOptions.ResumeLayout(false);
            this.tabScanOptions.PerformLayout();
            this.grpScanOptions.ResumeLayout(false);
            this.grpScanOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numUpDownDPI)).EndInit();
            this._tabAdvancedSettings.ResumeLayout(false);
            this._groupBoxLanguageSwitcher.ResumeLayout(false);
            this._groupBoxLanguageSwitcher.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numUpDownBrightness)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TabControl tabSettingsControl;
        private System.Windows.Forms.TabPage tabScanOptions;
        private System.Windows.Forms.GroupBox grpScanOptions;
        private System.Windows.Forms.Label lblColor;
        private System.Windows.Forms.ComboBox _comboBoxColor;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox _scannerComboBox;
        private System.Windows.Forms.TabPage _tabAdvancedSettings;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox _chkUseScannerSettings;
        private System.Windows.Forms.CheckBox _chkUseDocumentFeeder;
        private System.Windows.Forms.CheckBox _chkShowUI;
        private System.Windows.Forms.CheckBox _chkShowIndicator;
        private System.Windows.Forms.CheckBox _chkSupportScanRepeater;
        private System.Windows.Forms.NumericUpDown _numUpDownDPI;
        private System.Windows.Forms.ComboBox _comboBoxDirectionDPI;
        private System.Windows.Forms.Label _lblDirectionDPI;
        private System.Windows.Forms.CheckBox _chkSupportLogger;
        private System.Windows.Forms.Label _lblBrightness;
        private System.Windows.Forms.NumericUpDown _numUpDownBrightness;
        private System.Windows.Forms.GroupBox _groupBoxLanguageSwitcher;
        private System.Windows.Forms.RadioButton _radioBtnEnglishLang;
        private System.Windows.Forms.RadioButton _radioBtnRussianLang;
    }
}

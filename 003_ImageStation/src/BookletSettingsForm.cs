/*
 * Shows a modal dialog where the user picks the source of booklet pages: the images already
 * loaded, or a PDF file. Create records the choice in BookletPagesSource and closes with OK. When
 * PDF is chosen, a file path is required first. Cancel closes with Cancel. The caller reads
 * BookletPagesSource and SourceFilePath after an OK result.
 */
using System;
using System.Windows.Forms;

namespace ImageStation
{
    internal class BookletSettingsForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button _btnCreate;
        private Button btnCancel;
        private RadioButton _radioBtnLoadedImages;
        private RadioButton _radioBtnPdfFile;
        private Label _labelBookletPagesSource;
        private TextBox _txtBoxFilePath;
        private Button _btnChooseFile;

        public enum BookletPagesSourceEnum
        {
            LoadedImagesInControl,
            PdfFile
        }

        /// <summary>
        /// Holds the enum's zero value, LoadedImagesInControl, until Create is clicked, so read it
        /// only after an OK result.
        /// </summary>
        public BookletPagesSourceEnum BookletPagesSource { get; private set; }
        /// <summary>
        /// Returns the box text whichever source is chosen, so it is a PDF path only when
        /// BookletPagesSource is PdfFile; the box is read-only and filled only by the file picker.
        /// </summary>
        public string SourceFilePath
        {
            get
            {
                return _txtBoxFilePath.Text;
            }
        }

        public BookletSettingsForm()
        {
            InitializeComponent();
        }

        private void _btnCreateClick(object sender, EventArgs e)
        {
            if (_radioBtnLoadedImages.Checked)
            {
                BookletPagesSource = BookletPagesSourceEnum.LoadedImagesInControl;
            }
            else if (_radioBtnPdfFile.Checked)
            {
                // With no file chosen this returns before DialogResult is set, so the dialog stays
                // open after the warning.
                if (string.IsNullOrEmpty(_txtBoxFilePath.Text))
                {
                    MessageBox.Show(this, Properties.Resources.PDFFileNotSelected, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                BookletPagesSource = BookletPagesSourceEnum.PdfFile;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BtnCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Display a dialog box to browse files.
        /// Add filter so that .pdf files are selected
        /// Set files multi selected is false
        /// </summary>
        private void _btnChooseFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = Properties.Resources.PDFFiles,
                Multiselect = false,
                RestoreDirectory = true
            })
            {
                // Cancelling the picker keeps any path chosen earlier.
                if (openFileDialog.ShowDialog(this) == DialogResult.OK && !string.IsNullOrEmpty(openFileDialog.FileName))
                {
                    _txtBoxFilePath.Text = openFileDialog.FileName;
                }
            }
        }

        private void _radioBtnPdfFile_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on both check and uncheck, so the browse button follows the PDF radio and is
            // disabled when loaded images is selected.
            _btnChooseFile.Enabled = ((RadioButton)sender).Checked;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Makes loaded images the default choice, binds Enter to Create through AcceptButton and
        /// binds Escape to Cancel through CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BookletSettingsForm));
            this._btnCreate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this._radioBtnLoadedImages = new System.Windows.Forms.RadioButton();
            this._radioBtnPdfFile = new System.Windows.Forms.RadioButton();
            this._labelBookletPagesSource = new System.Windows.Forms.Label();
            this._txtBoxFilePath = new System.Windows.Forms.TextBox();
            this._btnChooseFile = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _btnCreate
            // 
            resources.ApplyResources(this._btnCreate, "_btnCreate");
            this._btnCreate.Name = "_btnCreate";
            this._btnCreate.UseVisualStyleBackColor = true;
            this._btnCreate.Click += new System.EventHandler(this._btnCreateClick);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancelClick);
            // 
            // _radioBtnLoadedImages
            // 
            resources.ApplyResources(this._radioBtnLoadedImages, "_radioBtnLoadedImages");
            this._radioBtnLoadedImages.Checked = true;
            this._radioBtnLoadedImages.Name = "_radioBtnLoadedImages";
            this._radioBtnLoadedImages.TabStop = true;
            this._radioBtnLoadedImages.UseVisualStyleBackColor = true;
            // 
            // _radioBtnPdfFile
            // 
            resources.ApplyResources(this._radioBtnPdfFile, "_radioBtnPdfFile");
            this._radioBtnPdfFile.Name = "_radioBtnPdfFile";
            this._radioBtnPdfFile.UseVisualStyleBackColor = true;
            this._radioBtnPdfFile.CheckedChanged += new System.EventHandler(this._radioBtnPdfFile_CheckedChanged);
            // 
            // _labelBookletPagesSource
            // 
            resources.ApplyResources(this._labelBookletPagesSource, "_labelBookletPagesSource");
            this._labelBookletPagesSource.Name = "_labelBookletPagesSource";
            // 
            // _txtBoxFilePath
            // 
            resources.ApplyResources(this._txtBoxFilePath, "_txtBoxFilePath");
            this._txtBoxFilePath.Name = "_txtBoxFilePath";
            this._txtBoxFilePath.ReadOnly = true;
            // 
            // _btnChooseFile
            // 
            resources.ApplyResources(this._btnChooseFile, "_btnChooseFile");
            this._btnChooseFile.Name = "_btnChooseFile";
            this._btnChooseFile.UseVisualStyleBackColor = true;
            this._btnChooseFile.Click += new System.EventHandler(this._btnChooseFile_Click);
            // 
            // BookletSettingsForm
            // 
            this.AcceptButton = this._btnCreate;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this._btnChooseFile);
            this.Controls.Add(this._txtBoxFilePath);
            this.Controls.Add(this._labelBookletPagesSource);
            this.Controls.Add(this._radioBtnPdfFile);
            this.Controls.Add(this._radioBtnLoadedImages);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this._btnCreate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BookletSettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

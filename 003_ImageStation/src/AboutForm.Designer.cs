namespace ImageStation
{
    partial class AboutForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this._lblProduct = new System.Windows.Forms.Label();
            this._lblVersion = new System.Windows.Forms.Label();
            this._lblLicenseType = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _lblProduct
            // 
            resources.ApplyResources(this._lblProduct, "_lblProduct");
            this._lblProduct.Name = "_lblProduct";
            // 
            // _lblVersion
            // 
            resources.ApplyResources(this._lblVersion, "_lblVersion");
            this._lblVersion.Name = "_lblVersion";
            // 
            // _lblLicenseType
            // 
            resources.ApplyResources(this._lblLicenseType, "_lblLicenseType");
            this._lblLicenseType.Name = "_lblLicenseType";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // AboutForm
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOk;
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this._lblLicenseType);
            this.Controls.Add(this._lblVersion);
            this.Controls.Add(this._lblProduct);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label _lblProduct;
        private System.Windows.Forms.Label _lblVersion;
        private System.Windows.Forms.Label _lblLicenseType;
        private System.Windows.Forms.Button btnOk;
    }
}

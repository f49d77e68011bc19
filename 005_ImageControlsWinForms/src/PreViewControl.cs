/*
 * A user control that shows one image in a picture box inside a panel that fills the control. The
 * user can drag the image or move it with the arrow keys, and zoom it around the mouse pointer
 * with the wheel; a label in the corner describes the current image. SetImage loads an ImageObject
 * from a temporary file path, then on the UI thread fills the label, ends the waiting state and
 * fits the picture box to the panel. Turning on the waiting image saves SupportZoomAndMouse and
 * switches it off. SetImage, CurImage and turning ShowWaitingImage off restore the saved value.
 * ImageManager creates its manager on first read and links it to this control and its window
 * handle.
 */
namespace ImageControls.WinForms
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using CoreEngine;
	using Validator = CoreEngine.Validator;
	using ImageControls.WinForms.Properties;
	using System.Windows.Forms;
	using System.Text;
	using System.Diagnostics;
	using ImageProcessing;
	using CoreEngine.ImageControls;
	using System.Threading;

	public class PreViewControl : UserControl, IPreViewControl
	{
		#region Поля
		private ImageObjectManager _imageManager;
		private bool _showWaitingImage;
		/// <summary>
		/// Value of SupportZoomAndMouse saved when the waiting image is shown, put back when the
		/// waiting state ends.
		/// </summary>
		private bool _oldSupportZoomAndMouseValue;
		private bool _showInfoPanel;
		/// <summary>
		/// Point in picture box coordinates where the left button went down; MouseMove measures the
		/// drag from it.
		/// </summary>
		private Point _mouseClickPos;
		/// <summary>
		/// True from a left-button press to its release while SupportZoomAndMouse is set.
		/// </summary>
		private bool _bMoving;
		private IContainer components;
		private Panel panelPreview;
		private CustomPictureBox pictureBoxPreview;
		private Label _infoPanel;

		/// <summary>
		/// Изображение, отображаемое во время длительных операций
		/// </summary>
		private volatile Image waitImage = Resources.wait;
		#endregion

		#region .ctor
		public PreViewControl()
		{
			InitializeComponent();
			this.SupportZoomAndMouse = true;
			this.SupportMouseWheelZooming = true;
			this.EnableZooming();
			// Runs after InitializeComponent, so the panel, label and picture box already exist;
			// controls added later get no handler.
			this.SetClickHandler(this);
			this.DoubleBuffered = true;
			this._infoPanel.Text = string.Empty;
			this._showInfoPanel = true;
		}
		#endregion

		#region Свойства
		/// <summary>
		/// Показывать ли панель с информацие о текущем изображении
		/// </summary>
		[ReadOnly(false)]
		[Description("Show image information panel")]
		[DefaultValue(true)]
		[DisplayName("ShowInfoPanel")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category(" UI")]
		public bool ShowInfoPanel
		{
			get
			{
				return this._showInfoPanel;
			}
			set
			{
				// Label visibility changes only on a real change; the field and the label both
				// start as true.
				if (value != this._showInfoPanel)
				{
					this._showInfoPanel = value;
					this._infoPanel.Visible = value;
				}
			}
		}

		/// <summary>
		/// Установить обработчик клика для всех вложенных контролов в редакторе
		/// </summary>
		/// <param name="userControl"></param>
		private void SetClickHandler(Control userControl)
		{
			// Recurses into every descendant, so a click anywhere inside gives this control focus
			// and ProcessCmdKey can pan with the arrow keys.
			foreach (Control control in userControl.Controls)
			{
				control.Click += this.PreViewControl_Click;

				if (control.HasChildren)
				{
					this.SetClickHandler(control);
				}
			}
		}

		/// <summary>
		/// На время выполнения длительных операций надо отображать специальное изображение, оповещая об этом пользователя
		/// </summary>
		public bool ShowWaitingImage
		{
			get
			{
				return this._showWaitingImage;
			}

			set
			{
                if (value)
                {
                    // The guard keeps a second true from overwriting the saved flag with the false
                    // already set here, which would lose the user's setting.
                    if (this.pictureBoxPreview.Image != waitImage)
                    {
                        this._oldSupportZoomAndMouseValue = this.SupportZoomAndMouse;
                        this.SupportZoomAndMouse = false;
                        // CenterImage draws the waiting picture at its own size in the middle
                        // instead of stretching it.
                        this.pictureBoxPreview.SizeMode = PictureBoxSizeMode.CenterImage;
                        this.pictureBoxPreview.Image = waitImage;
                        this.pictureBoxPreview.Refresh();
                    }
                }
                else
                {
                    if (this.pictureBoxPreview.SizeMode != PictureBoxSizeMode.Zoom)
                    {
                        this.pictureBoxPreview.SizeMode = PictureBoxSizeMode.Zoom;
                    }

                    // Only a real waiting state clears the image and restores the flag; setting
                    // false while not waiting keeps the current image.
                    if (this._showWaitingImage)
                    {
                        this.pictureBoxPreview.Image = null;
                        this.SupportZoomAndMouse = this._oldSupportZoomAndMouseValue;
                    }
                }

                this._showWaitingImage = value;
            }
		}

		/// <summary>
		/// Менеджер изображений
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[ReadOnly(true)]
		public ImageObjectManager ImageManager
		{
			get
			{
				// Reading Handle creates the window handle if it does not exist yet; a manager
				// assigned through the setter gets neither link.
				if (this._imageManager == null)
				{
					this._imageManager = new ImageObjectManager();
					this._imageManager.PreViewCtrl = this;
					this._imageManager.OwnerPtr = this.Handle;
				}
				return this._imageManager;
			}
			set
			{
				if (this._imageManager == value)
				{
					return;
				}
				this._imageManager = value;
			}
		}

		/// <summary>
		/// текущее отображаемое изображение
		/// </summary>
		public Image CurImage
		{
			get
			{
				return this.pictureBoxPreview.Image;
			}
			set
			{
				if (this.pictureBoxPreview.Image == value)
				{
					return;
				}
				this.pictureBoxPreview.Image = value;
				// Assigning a new image also ends the waiting state and restores the saved flag.
				if (this._showWaitingImage)
				{
					this.SupportZoomAndMouse = this._oldSupportZoomAndMouseValue;
					this._showWaitingImage = false;

				}
			}
		}

		/// <summary>
		/// кастомный PictureBox
		/// </summary>
		public CustomPictureBox PictureBox
		{
			get
			{
				return this.pictureBoxPreview;
			}
		}

		public bool SupportZoomAndMouse { get; set; }

		/// <summary>
		/// Поддерживать ли зум колесом мыши
		/// </summary>
		public bool SupportMouseWheelZooming { get; set; }
		#endregion

		#region Повороты
		public void RotateRight()
		{
			if (this.CurImage == null)
			{
				return;
			}

			// RotateFlip changes the Image object in place, so the rotation stays with it; Refresh
			// repaints at once.
			this.CurImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
			this.pictureBoxPreview.Refresh();
		}

		public void RotateLeft()
		{
			if (this.CurImage == null)
			{
				return;
			}

			this.CurImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
			this.pictureBoxPreview.Refresh();
		}

		public void Rotate180()
		{
			if (this.CurImage == null)
			{
				return;
			}
			
			this.CurImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
			this.pictureBoxPreview.Refresh();
		}
		#endregion

		#region Зум
		/// <summary>
		/// множитель зума
		/// </summary>
		private double _zoomMultiplier = 1.25;

		[Localizable(true)]
		[Description("Множитель зума")]
		[DisplayName("ZoomMultiplier")]
		public double ZoomMultiplier
		{
			get
			{
				return this._zoomMultiplier;
			}
			set
			{
				// Accepts 1.0 through 10.0 inclusive and throws ArgumentException otherwise; at
				// 1.0 zooming leaves the size unchanged.
				if (value < 1.0 || value > 10.0)
				{
					throw new ArgumentException("Некорректное значение для множителя зума. Значение должно быть в диапазоне (1; 10)");
				}

				this._zoomMultiplier = value;
			}
		}

		/// <summary>
		/// Увеличить картинку
		/// </summary>
		public void ZoomIn(MouseEventArgs e)
		{
			this.ZoomPictureBox(true, e);
		}

		/// <summary>
		/// Уменьшить картинку
		/// </summary>
		public void ZoomOut(MouseEventArgs e)
		{
			this.ZoomPictureBox(false, e);
		}

		/// <summary>
		/// Зуммирование изображения
		/// </summary>
		/// <param name="zoomIn">если true - увеличить PictureBox, иначе уменьшить</param>
		/// <param name="e"></param>
		private void ZoomPictureBox(bool zoomIn, MouseEventArgs e)
		{
			// The mouse point counts only when it lies inside the picture box bounds; otherwise
			// zooming centres on the middle of the box.
			bool isMouseArgs = e != null &&
				e.X >= this.pictureBoxPreview.Left && e.X <= this.pictureBoxPreview.Width + this.pictureBoxPreview.Left &&
				e.Y >= this.pictureBoxPreview.Top && e.Y <= this.pictureBoxPreview.Height + this.pictureBoxPreview.Top;

			int mouseX = isMouseArgs ? e.X - this.pictureBoxPreview.Left : this.pictureBoxPreview.Width / 2;
			int mouseY = isMouseArgs ? e.Y - this.pictureBoxPreview.Top : this.pictureBoxPreview.Height / 2;
			double factor = zoomIn ? this.ZoomMultiplier : 1 / this.ZoomMultiplier;

			// Relative position of the anchor point inside the box, from 0 to 1, kept fixed while
			// the size changes.
			double x = (double)mouseX / this.pictureBoxPreview.Width;
			double y = (double)mouseY / this.pictureBoxPreview.Height;

			int width = (int)Math.Round(this.pictureBoxPreview.Width * factor);
			int height = (int)Math.Round(this.pictureBoxPreview.Height * factor);

			// The zoom is skipped entirely, not clamped, when either side would drop below 100 px
			// when shrinking or exceed 5500 px when growing.
			if ((width < 100 || height < 100) && !zoomIn)
			{
				return;
			}
			if ((width > 5500 || height > 5500) && zoomIn)
			{
				return;
			}

			// Example: a 400x300 box at Left 0 with the mouse at X 100 and a factor of 1.25
			// becomes 500 wide, x = 0.25, and Left = 0 - round(100 * 0.25) = -25. The image point
			// under the cursor stays at -25 + 0.25 * 500 = 100.
			int left = this.pictureBoxPreview.Left - (int)Math.Round((width - this.pictureBoxPreview.Width) * x);
			int top = this.pictureBoxPreview.Top - (int)Math.Round((height - this.pictureBoxPreview.Height) * y);

			this.pictureBoxPreview.Bounds = new Rectangle(new Point(left, top), new Size(width, height));
		}

		#endregion

		/// <summary>
		/// Включение функциональности перемещения изображения и зуммирования
		/// </summary>
		private void EnableZooming()
		{
			// The wheel is handled on the control itself and depends only on
			// SupportMouseWheelZooming. A positive Delta zooms in; zero or negative zooms out.
			this.MouseWheel += (s, e) =>
			{
				Trace.WriteLine(e.Delta);

				if (!this.SupportMouseWheelZooming)
				{
					return;
				}

				this.ZoomPictureBox(e.Delta > 0, e);
			};

			// e.Location is relative to the picture box, which moves with the pointer, so the
			// offset from the press point is the drag step on each move and the press point needs
			// no update.
			this.pictureBoxPreview.MouseMove += (s, e) =>
			{
				if (this._bMoving && this.SupportZoomAndMouse)
				{
					Point newMousePos = e.Location;
					this.pictureBoxPreview.Left += (newMousePos.X - this._mouseClickPos.X);
					this.pictureBoxPreview.Top += (newMousePos.Y - this._mouseClickPos.Y);
				}

			};

			this.pictureBoxPreview.MouseUp += (s, e) =>
			{
				if (this.SupportZoomAndMouse == false)
				{
					return;
				}

				if (e.Button == MouseButtons.Left)
				{
					this._bMoving = false;
					this.Cursor = Cursors.Default;
				}
			};

			this.pictureBoxPreview.MouseDown += (s, e) =>
			{
				if (this.SupportZoomAndMouse == false)
				{
					return;
				}

				if (e.Button == MouseButtons.Left)
				{
					this._mouseClickPos = e.Location;
					this._bMoving = true;
					this.Cursor = Cursors.SizeAll;
				}
			};
		}

		/// <summary>
		/// Масштабирует PictureBox под panel
		/// </summary>
		public void ScalePictureBoxToFit()
		{
			// Resets zoom and pan: the box is placed at the panel origin at the panel's size, and
			// Zoom mode scales the image inside it.
			this.pictureBoxPreview.Bounds = new Rectangle(new Point(0, 0),
				new Size(this.panelPreview.Width, this.panelPreview.Height));
		}

		private void PreViewControl_Resize(object sender, EventArgs e)
		{
			ScalePictureBoxToFit();
        }
        /// <summary>
        /// Передвинуть изображение
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        public void MovePictureBox(int dx, int dy)
        {
            // Shifts by the given pixels with no bounds check.
            this.pictureBoxPreview.Left += dx;
            this.pictureBoxPreview.Top += dy;
        }

        /// <summary>
        /// Установка изображения
        /// </summary>
        /// <param name="imgObj">устанавливаемое изображение</param>
        public void SetImage(ImageObject imgObj)
		{
			// The same object reference does nothing, so re-showing the current image needs a
			// different object first (see ReloadCurrentImage).
			if (imgObj == this.pictureBoxPreview.CurrentImageObject)
			{
                return;
            }

            Action task = null;
            string tempFileName = this.pictureBoxPreview.TempFileName;
            // The previously shown object; its data is released in the finally block whatever
            // happens.
            ImageObject oldImg =  this.pictureBoxPreview.CurrentImageObject;

            try
            {
                byte[] img = imgObj?.Data;

                ((ISupportInitialize)this.pictureBoxPreview).BeginInit();

                if (this.pictureBoxPreview.SizeMode != PictureBoxSizeMode.Zoom)
                {
                    this.pictureBoxPreview.SizeMode = PictureBoxSizeMode.Zoom;
                }

                // The picture box loads from a temporary file that the ImageObject provides; null
                // gives an empty path.
                string newTempFilePath = (imgObj != null) ? imgObj.CreateAndGetTempFileName(false) : string.Empty;
                this.pictureBoxPreview.ImageLocation = newTempFilePath;
                // Mono's PictureBox keeps a picture it loaded in the background when the location is cleared.
                if (imgObj == null) this.pictureBoxPreview.Image = null;
                // Stored on the picture box so the next call can compare against it and release
                // it.
                this.pictureBoxPreview.TempFileName = newTempFilePath;
                this.pictureBoxPreview.CurrentImageObject = imgObj;

                ((ISupportInitialize)this.pictureBoxPreview).EndInit();

                if (task == null)
                {
                    // This work touches UI controls. From another thread it is queued with
                    // BeginInvoke and runs after this method returns; on the UI thread it runs at
                    // once.
                    task = delegate
                    {
                        this.UpdateImageInfoPanel(imgObj);

                        if (this._showWaitingImage)
                        {
                            this.SupportZoomAndMouse = this._oldSupportZoomAndMouseValue;
                            this._showWaitingImage = false;

                        }
                        // Fitting the box also throws away any zoom or pan left from the previous
                        // image.
                        this.ScalePictureBoxToFit();
                    };
                }

                Action operation = task;
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(operation);
                }
                else
                {
                    operation();
                }
            }
            catch (ThreadAbortException)
            {
                // If the thread is aborted mid-load, the new object's data is reset while holding
                // a lock on that object.
                if (imgObj != null)
                {
                    object item = imgObj;
                    Monitor.Enter(item);
                    try
                    {
                        imgObj.ResetData(false);
                    }
                    finally
                    {
                        Monitor.Exit(item);
                    }
                }
            }
            finally
            {
                // Releases the old object's data under a lock on it, after both normal completion
                // and an exception.
                if (oldImg != null)
                {
                    object item = oldImg;
                    Monitor.Enter(item);
                    try
                    {
                        oldImg.ResetData(false);
                    }
                    finally
                    {
                        Monitor.Exit(item);
                    }
                }
            }
        }

        /// <summary>
        /// updates the information of the selected image
        /// </summary>
        private void UpdateImageInfoPanel(ImageObject imgObj)
        {
            // A hidden panel keeps whatever text it had.
            if (!this.ShowInfoPanel)
                return;

            if (imgObj == null)
            {
                this._infoPanel.Text = string.Empty;
                return;
            }

            StringBuilder infoText = new StringBuilder();
            infoText.AppendLine(Resources.ImageInfo + ":");
            if (!string.IsNullOrEmpty(imgObj.FilePath))
            {
                infoText.AppendLine(Resources.FileName + ": " + imgObj.GetFileName());
            }

            // Archives show only a type line; Unknown types show only the header and the file
            // name.
            if (imgObj.GetFileType().FileType == Validator.FileType.Archive)
            {
                infoText.AppendLine(string.Format("{0}: {1}", Resources.Type, Resources.Archive));
            }
            else
            {
                if (imgObj.GetFileType().FileType != Validator.FileType.Unknown)
                {
                    ImageDescription imgDescription = imgObj.GetImageDescription();

                    // Size appears only when FilePath is set, and the page only when PageIndex is
                    // positive; a null PageIndex fails the lifted comparison.
                    infoText.AppendLine(Resources.Type + ":" + imgObj.GetFileExtension() + (string.IsNullOrEmpty(imgObj.FilePath) ? "" : "; " + Resources.Size + ":" + imgDescription.SizeToString()) +
                        (imgObj.PageIndex > 0 && imgObj.PageIndex != null ? "; " + Resources.Page + ": " + imgObj.PageIndex : ""));
                    infoText.AppendLine(Resources.Resolution + ":" + imgDescription.Dimension.Width + "x" + imgDescription.Dimension.Height + "; Dpi: " + imgDescription.Dpi);
                }
            }
            this._infoPanel.Text = infoText.ToString();
        }

        /// <summary>
        /// Центрирует PictureBox по панели.
        /// </summary>
        private void CenterPictureBox()
        {
            // Uses the control's size, which matches the panel's because the panel fills the
            // control.
            this.pictureBoxPreview.Left = (this.Width - this.pictureBoxPreview.Width) / 2;
            this.pictureBoxPreview.Top = (this.Height - this.pictureBoxPreview.Height) / 2;
        }

        /// <summary>
        /// перезагрузка текущего изображения в PreViewControl
        /// </summary>
        public void ReloadCurrentImage()
        {
            // Reads the field directly, so the manager must already exist and have MiniPreViewCtrl
            // set. Clearing first stops SetImage's equality check from skipping the reload and
            // releases the old data before Current is reset and shown again.
            this._imageManager.MiniPreViewCtrl.SafeUpdateImages(() =>
            {
                this.SetImage(null);
                if (this._imageManager.Current != null)
                {
                    this._imageManager.Current.ResetData(true);
                    this.SetImage(this._imageManager.Current);
                }
            });
        }
        #region Events

        private void PreViewControl_Click(object sender, EventArgs e)
		{
			if (!this.Focused)
			{
				this.Focus();
			}
		}

		#endregion

		#region Горячие клавиши
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
		{
			if (!this.SupportZoomAndMouse)
			{
				return base.ProcessCmdKey(ref msg, keyData);
			}

			switch (keyData)
			{
				// Arrow keys pan the box by 30 px; the base method still runs afterwards, so the
				// key goes on to normal processing.
				case Keys.Right: this.pictureBoxPreview.Left += 30; break;
				case Keys.Left: this.pictureBoxPreview.Left -= 30; break;
				case Keys.Up: this.pictureBoxPreview.Top -= 30; break;
				case Keys.Down: this.pictureBoxPreview.Top += 30; break;
				default: break;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		#endregion

		#region Component Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The label is anchored bottom-right, so it stays in that corner of the panel when the
		/// control resizes.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelPreview = new System.Windows.Forms.Panel();
			this._infoPanel = new System.Windows.Forms.Label();
			this.pictureBoxPreview = new CustomPictureBox();
			this.panelPreview.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).BeginInit();
			this.SuspendLayout();
			// 
			// panelPreview
			// 
			this.panelPreview.BackColor = System.Drawing.Color.FromArgb(91, 120, 143);
			this.panelPreview.Controls.Add(this._infoPanel);
			this.panelPreview.Controls.Add(this.pictureBoxPreview);
			this.panelPreview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelPreview.Location = new System.Drawing.Point(0, 0);
			this.panelPreview.Name = "panelPreview";
			this.panelPreview.Size = new System.Drawing.Size(927, 664);
			this.panelPreview.TabIndex = 11;
			// 
			// _infoPanel
			// 
			this._infoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._infoPanel.BackColor = System.Drawing.Color.FromArgb(91, 120, 143);
			this._infoPanel.ForeColor = System.Drawing.Color.White;
			this._infoPanel.Location = new System.Drawing.Point(628, 591);
			this._infoPanel.Name = "_infoPanel";
			this._infoPanel.Padding = new System.Windows.Forms.Padding(5);
			this._infoPanel.Size = new System.Drawing.Size(296, 64);
			this._infoPanel.TabIndex = 30;
			this._infoPanel.Text = "Информация об изображении:";
			// 
			// pictureBoxPreview
			// 
			this.pictureBoxPreview.BackColor = System.Drawing.Color.FromArgb(91, 120, 143);
			this.pictureBoxPreview.ErrorImage = null;
			this.pictureBoxPreview.InitialImage = Resources.wait;
			this.pictureBoxPreview.Location = new System.Drawing.Point(21, 20);
			this.pictureBoxPreview.Name = "pictureBoxPreview";
			this.pictureBoxPreview.Size = new System.Drawing.Size(59, 70);
			this.pictureBoxPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBoxPreview.TabIndex = 29;
			this.pictureBoxPreview.TabStop = false;
			// 
			// PreViewControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelPreview);
			this.Name = "PreViewControl";
			this.Size = new System.Drawing.Size(927, 664);
			this.Resize += new System.EventHandler(this.PreViewControl_Resize);
			this.panelPreview.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPreview)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}

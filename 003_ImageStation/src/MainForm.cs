/*
 * Main window that builds a thumbnail strip and a preview in a split container, a toolbar of
 * commands, and an ImageObjectManager wired to both views through a ControlsManager. The
 * constructor applies the saved splitter position and thumbnail size. Initialize must be called
 * afterwards to read the licence state, and closing writes the layout back to the settings file.
 * Toolbar clicks go to handlers that read or change the manager's current image or the strip's
 * selection; several buttons share one handler and are told apart by sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CoreEngine;
using CoreEngine.Print;
using ImageControls.WinForms;
using ImageProcessing;
using ImageProcessingWin.Processing;
using ImageStation.Entities;
using ImageStation.Properties;
using License.Client;
using TwainDotNet;

namespace ImageStation
{
	/// <summary>
	/// Главное окно: лента миниатюр слева, просмотр справа и панель команд
	/// </summary>
	internal class MainForm : Form
	{
		#region Поля

		/// <summary>
		/// Source of saved settings; the form reads them on construction and in commands, and
		/// writes them back on closing.
		/// </summary>
		internal SettingsManager _settingsManager;

		/// <summary>
		/// Изображения ленты и просмотра
		/// </summary>
		internal readonly ImageObjectManager _imageManager;

		/// <summary>
		/// Состояние лицензии; null, если его не удалось прочитать
		/// </summary>
		private CorrectLicense _license;

		/// <summary>
		/// Заголовок окна без отметки демо-режима
		/// </summary>
		private readonly string _title;

		private IContainer components = null;
		internal ToolStrip _toolStrip;
		internal SplitContainer _splitContainer;
		internal MiniPreViewControl _miniPreView;
		internal PreViewControl _preView;
		private ToolStripButton _btnOpenFiles;
		private ToolStripButton _btnOpenFolder;
		private ToolStripButton _btnScan;
		private ToolStripButton _btnSaveSelected;
		private ToolStripButton _btnSaveAll;
		private ToolStripButton _btnBooklet;
		private ToolStripButton _btnPrint;
		private ToolStripButton _btnPrevious;
		private ToolStripButton _btnNext;
		private ToolStripButton _btnMoveBack;
		private ToolStripButton _btnMoveForward;
		private ToolStripButton _btnRotateLeft;
		private ToolStripButton _btnRotateRight;
		private ToolStripButton _btnRotate180;
		private ToolStripButton _btnDeleteSelected;
		private ToolStripButton _btnDeleteAll;
		private ToolStripButton _btnImageProcessing;
		private ToolStripButton _btnBlankPageCheck;
		private ToolStripButton _btnBarcodeSearch;
		private ToolStripButton _btnSettings;
		private ToolStripButton _btnActivation;
		private ToolStripButton _btnAbout;

		#endregion

		#region Конструктор

		/// <summary>
		/// InitializeComponent must run first, because it creates the controls that the following
		/// lines configure.
		/// </summary>
		public MainForm(SettingsManager settingsManager)
		{
			InitializeComponent();

			// Taken after InitializeComponent, so it holds the title applied from resources;
			// ReadActivationStatus builds Text from it.
			_title = Text;
			_settingsManager = settingsManager;
			_splitContainer.SplitterDistance = _settingsManager.Settings.SplitterDistance;
			_miniPreView.ImageSize = _settingsManager.Settings.TrumbnailSize;

			// Both views share one ControlsManager, so a change of current image updates the
			// preview and the strip selection together.
			_imageManager = new ImageObjectManager(new ControlsManager(_miniPreView, _preView));
			_imageManager.OwnerControl = this;
		}

		/// <summary>
		/// Читает состояние лицензии и запускает проверку версии
		/// </summary>
		internal void Initialize()
		{
			// The licence state is read before the version check starts.
			ReadActivationStatus();
			new VersionValidator(this);
		}

		/// <summary>
		/// Любая ошибка чтения означает, что программа не активирована
		/// </summary>
		private void ReadActivationStatus()
		{
			// The activator call runs inside WaitingHelper.Wait, and any exception becomes null,
			// which is then treated as not activated.
			_license = (CorrectLicense)WaitingHelper.Wait(this, Resources.GettingStatus, new Func<CorrectLicense>(() =>
			{
				try
				{
					using (var activator = new ProductActivator())
						return activator.GetActivationStatus();
				}
				catch
				{
					return null;
				}
			}));
			// Text is rebuilt from _title on each call, so a second call after activation drops
			// the demo suffix instead of adding another. For example, title T becomes "T - " plus
			// the demo string when not activated, and T again once activated.
			_imageManager.IsActivated = _license != null && _license.IsActivated;
			Text = _imageManager.IsActivated ? _title : _title + " - " + Resources.Demo;
		}

		/// <summary>
		/// Settings are written after the FormClosing event is raised, whatever value e.Cancel is
		/// left at.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);

			_settingsManager.Settings.SplitterDistance = _splitContainer.SplitterDistance;
			_settingsManager.Settings.TrumbnailSize = _miniPreView.ImageSize;
			_settingsManager.SaveSettingToFile();
		}

		#endregion

		#region Команды

		private void OpenFilesClick(object sender, EventArgs e)
		{
			_miniPreView.AddFromFileDialog();
		}

		private void OpenFolderClick(object sender, EventArgs e)
		{
			// The dialog starts at the remembered folder and returns the chosen one through ref.
			string path = _settingsManager.Settings.FolderDialogLastSelectedPath;
			_miniPreView.AddFromFolderDialog(ref path);
			// При отмене выбора запомненная папка остается прежней
			if (path != null)
				_settingsManager.Settings.FolderDialogLastSelectedPath = path;
		}

		/// <summary>
		/// Сканирует выбранным в настройках сканером; страницы добавляются в ленту по мере сканирования
		/// </summary>
		private void ScanClick(object sender, EventArgs e)
		{
			ScanOptions options = _settingsManager.Settings.ScanSettings;
			// With no scanner chosen in settings, scanning does not start and only a notice is
			// shown.
			if (string.IsNullOrEmpty(options.DefaultScanner))
			{
				MessageBox.Show(this, Resources.ScannerNotChosen, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			// Settings options are copied into ScanSettings field by field. Color is passed by its
			// name, and the DirectionDpi cast keeps the numeric value, so both enums must keep
			// matching values.
			_imageManager.GetImagesFromScanner(options.DefaultScanner, new ScanSettings
			{
				Resolution = new ResolutionSettings { Dpi = options.Resolution, DirectionDpi = (Utilities.DirectionDpiSettings)options.DirectionDpi },
				Color = options.Color.ToString(),
				UseDocumentFeeder = options.UseDocumentFeeder,
				EnableIsIsScanning = options.EnableIsIs,
				ShowUI = options.ShowUI,
				ShowIndicator = options.ShowIndicator,
				SupportLogger = options.SupportLogger,
				SupportScanRepeater = options.SupportScanRepeater,
				SupportWrapperInWIA = options.SupportWrapperInWIA,
				UseScannerSettings = options.UseScannerSettings
			});
		}

		private void SaveClick(object sender, EventArgs e)
		{
			try
			{
				// Both save buttons use this handler; the flag is true only for _btnSaveAll.
				_miniPreView.SaveSelectedImages(sender == _btnSaveAll);
			}
			catch (Exception ex)
			{
				ShowError(Resources.SavingImagesError, ex);
			}
		}

		/// <summary>
		/// Буклет из загруженных изображений или из выбранного файла PDF
		/// </summary>
		private void BookletClick(object sender, EventArgs e)
		{
			using (var form = new BookletSettingsForm())
			{
				if (form.ShowDialog(this) != DialogResult.OK)
					return;

				// A PDF source needs no loaded images, so only the image source is refused when
				// the collection is empty.
				bool fromFile = form.BookletPagesSource == BookletSettingsForm.BookletPagesSourceEnum.PdfFile;
				if (!fromFile && _imageManager.ImageCollection.Count == 0)
				{
					MessageBox.Show(this, Resources.BookletImagesNotUploaded, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				try
				{
					// The source path is passed only for a PDF source and is null otherwise.
					_miniPreView.SaveToBookletImages(true, fromFile ? form.SourceFilePath : null, 0, 0);
				}
				catch (Exception ex)
				{
					ShowError(Resources.CreatingBookletError, ex);
				}
			}
		}

		private void PrintClick(object sender, EventArgs e)
		{
			var printer = new Printer();
			if (printer.ShowPrinterDialog() != DialogResult.OK)
				return;

			try
			{
				// Prints the strip's selected items, passed as their indexes.
				printer.Print(_imageManager, _miniPreView.SelectedItems.Select(item => item.Index).ToArray());
			}
			catch (Exception ex)
			{
				// Сообщение демо-режима показывается как есть
				MessageBox.Show(this, ex.Message, Resources.PrintingError, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void PreviousClick(object sender, EventArgs e)
		{
			_imageManager.ToPrevious();
		}

		private void NextClick(object sender, EventArgs e)
		{
			_imageManager.ToNext();
		}

		private void MoveBackClick(object sender, EventArgs e)
		{
			_imageManager.MoveBackCurrentImage();
		}

		private void MoveForwardClick(object sender, EventArgs e)
		{
			_imageManager.MoveForwardCurrentDocument();
		}

		/// <summary>
		/// Shared by the three rotate buttons; any sender other than the left and right buttons
		/// rotates by 180 degrees.
		/// </summary>
		private void RotateClick(object sender, EventArgs e)
		{
			ImageObject current = _imageManager.Current;
			// Without a current image nothing happens.
			if (current == null)
				return;

			if (sender == _btnRotateLeft)
				current.RotateLeft();
			else if (sender == _btnRotateRight)
				current.RotateRight();
			else
				current.Rotate180();
			// The preview is reloaded so it shows the rotated current image.
			_preView.ReloadCurrentImage();
		}

		private void DeleteClick(object sender, EventArgs e)
		{
			// The flag is true only for _btnDeleteAll.
			_imageManager.DeleteSelectedImages(sender == _btnDeleteAll);
		}

		/// <summary>
		/// Обработка текущего изображения; сохраненный результат показывается в просмотре и ленте
		/// </summary>
		private void ImageProcessingClick(object sender, EventArgs e)
		{
			if (_imageManager.Current == null)
				return;

			using (var form = new ImageProcessForm(_imageManager.Current, _settingsManager))
			{
				// Only an OK result reloads the preview; any other result leaves it as it was.
				if (form.ShowDialog(this) == DialogResult.OK)
					_preView.ReloadCurrentImage();
			}
		}

		/// <summary>
		/// Проверяет выбранные изображения на пустые страницы и показывает результат по каждому файлу
		/// </summary>
		private void BlankPageCheckClick(object sender, EventArgs e)
		{
			// The selection is taken before the waiting call, and the lambda only reads this list.
			var images = _miniPreView.GetSelectedImages();
			var result = (string)WaitingHelper.Wait(this, Resources.CheckingResults, new Func<string>(() =>
			{
				var text = new StringBuilder();
				foreach (var image in images)
				{
					// Each bitmap is disposed after its check, so only one is held at a time.
					using (var bitmap = (Bitmap)image.GetImageForAction())
					{
						bool isBlank = new ImageCorrection(_settingsManager.Settings.ProcessingSettings, bitmap).IsBlankImage();
						text.AppendLine(image.GetFileName() + " - " + (isBlank ? Resources.BlankPage : Resources.NotBlankPage));
					}
				}
				// For two selected images, the text has two file lines followed by the count line
				// ending in 2.
				return text.AppendLine(Resources.ProcessedFilesCountMessage + images.Count).ToString();
			}));

			// A null result shows no message.
			if (result != null)
				MessageBox.Show(this, result, Resources.ProcessingCompleted, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Ищет штрих-коды на выбранных изображениях
		/// </summary>
		private void BarcodeSearchClick(object sender, EventArgs e)
		{
			// Runs on the UI thread without a waiting window. The first exception stops the loop,
			// shows an error and discards the results gathered so far.
			var text = new StringBuilder();
			try
			{
				foreach (var image in _miniPreView.GetSelectedImages())
				{
					using (var bitmap = (Bitmap)image.GetImageForAction())
					using (var detector = new BarcodeDetector(bitmap) { TryFindInBinaryImageIfNotFound = true, TryRotateImageAndSearchAgain = true })
					{
						string[] values = detector.DecodeAll();
						// Values "A" and "B" give "name: A, B"; no values give the not-recognized
						// text.
						text.AppendLine(image.GetFileName() + ": " + (values.Length > 0 ? string.Join(", ", values) : Resources.NotRecognized));
					}
				}
			}
			catch (Exception ex)
			{
				ShowError(Resources.SearchingBarcodeError, ex);
				return;
			}
			MessageBox.Show(this, text.ToString(), Resources.SearchResults, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void SettingsClick(object sender, EventArgs e)
		{
			using (var form = new SettingsForm(_settingsManager))
				form.ShowDialog(this);
		}

		/// <summary>
		/// Активация через сервер лицензий введенным ключом
		/// </summary>
		private void ActivationClick(object sender, EventArgs e)
		{
			string key = AskLicenseKey();
			// A cancelled dialog, or a key that is empty after trimming, ends the command here.
			if (string.IsNullOrEmpty(key))
				return;

			string error;
			// edition starts as Invalid and is filled by the activator through ref; only the major
			// and minor version numbers are sent.
			var edition = ProductEdition.Invalid;
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			bool activated;
			using (var activator = new ProductActivator())
				activated = activator.ActivateOnline(key, "ImageStation", Properties.Settings.Default.LicenseServerUrl, version.Major, version.Minor, out error, ref edition);

			if (activated)
			{
				MessageBox.Show(this, Resources.SuccessfulActivation, _btnActivation.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				// Rereading the status updates IsActivated and the title after a successful
				// activation.
				ReadActivationStatus();
			}
			else
			{
				MessageBox.Show(this, Resources.ActivationFailedMessage + "\r\n" + error, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void AboutClick(object sender, EventArgs e)
		{
			// _license may be null, in which case the about window shows the demo type.
			using (var form = new AboutForm(_license))
				form.ShowDialog(this);
		}

		/// <summary>
		/// Дает каждому изображению новый размер миниатюры ленты
		/// </summary>
		private void ResizeThumbnailImages()
		{
			// Handles the strip's ResizeThumbnailImages event, which is hooked in
			// InitializeComponent; every image gets the strip's current size.
			foreach (var image in _imageManager.ImageCollection)
				image.ChangeThumbnailSize(_miniPreView.ImageSize.Width, _miniPreView.ImageSize.Height);
		}

		#endregion

		#region Вспомогательные методы

		private void ShowError(string text, Exception ex)
		{
			// The exception message goes on a line below the caller's text.
			MessageBox.Show(this, text + "\r\n" + ex.Message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Запрашивает лицензионный ключ; null при отмене
		/// </summary>
		private string AskLicenseKey()
		{
			// The key dialog is built in code and has only an OK button. Closing it any other way
			// returns a result other than OK, and the method then gives null.
			using (var form = new Form { Text = _btnActivation.Text, ClientSize = new Size(420, 95), FormBorderStyle = FormBorderStyle.FixedDialog,
				StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
			{
				var keyBox = new TextBox { Bounds = new Rectangle(10, 32, 400, 20) };
				var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(335, 62, 75, 23) };
				form.Controls.AddRange(new Control[] { new Label { Text = Resources.EnterLisenceKeyMessage, Bounds = new Rectangle(10, 8, 400, 20) }, keyBox, okButton });
				form.AcceptButton = okButton;
				return form.ShowDialog(this) == DialogResult.OK ? keyBox.Text.Trim() : null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Buttons are created with a null caption, an image, a click handler and a name. The loop
		/// below then applies resources by that name to each button and skips the separators.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			_toolStrip = new ToolStrip();
			_splitContainer = new SplitContainer();
			_miniPreView = new MiniPreViewControl();
			_preView = new PreViewControl();
			_btnOpenFiles = new ToolStripButton(null, Resources.Upload, OpenFilesClick, "_btnOpenFiles");
			_btnOpenFolder = new ToolStripButton(null, Resources.Folder_Open, OpenFolderClick, "_btnOpenFolder");
			_btnScan = new ToolStripButton(null, Resources.Scanner, ScanClick, "_btnScan");
			_btnSaveSelected = new ToolStripButton(null, Resources.Floppy, SaveClick, "_btnSaveSelected");
			_btnSaveAll = new ToolStripButton(null, Resources.Save_As, SaveClick, "_btnSaveAll");
			_btnBooklet = new ToolStripButton(null, Resources.Pdf, BookletClick, "_btnBooklet");
			_btnPrint = new ToolStripButton(null, Resources.Print, PrintClick, "_btnPrint");
			_btnPrevious = new ToolStripButton(null, Resources.Left_Arrow, PreviousClick, "_btnPrevious");
			_btnNext = new ToolStripButton(null, Resources.Next, NextClick, "_btnNext");
			_btnMoveBack = new ToolStripButton(null, Resources.Road_Left, MoveBackClick, "_btnMoveBack");
			_btnMoveForward = new ToolStripButton(null, Resources.Road_Right, MoveForwardClick, "_btnMoveForward");
			_btnRotateLeft = new ToolStripButton(null, Resources.Command_Undo, RotateClick, "_btnRotateLeft");
			_btnRotateRight = new ToolStripButton(null, Resources.Command_Redo, RotateClick, "_btnRotateRight");
			_btnRotate180 = new ToolStripButton(null, Resources.U_turn, RotateClick, "_btnRotate180");
			_btnDeleteSelected = new ToolStripButton(null, Resources.Delete1, DeleteClick, "_btnDeleteSelected");
			_btnDeleteAll = new ToolStripButton(null, Resources.Garbage, DeleteClick, "_btnDeleteAll");
			_btnImageProcessing = new ToolStripButton(null, Resources.Editor, ImageProcessingClick, "_btnImageProcessing");
			_btnBlankPageCheck = new ToolStripButton(null, Resources.Orientation_Landscape, BlankPageCheckClick, "_btnBlankPageCheck");
			_btnBarcodeSearch = new ToolStripButton(null, Resources.Document_Find_02, BarcodeSearchClick, "_btnBarcodeSearch");
			_btnSettings = new ToolStripButton(null, Resources.Settings_02, SettingsClick, "_btnSettings");
			_btnActivation = new ToolStripButton(null, Resources.Tools, ActivationClick, "_btnActivation");
			_btnAbout = new ToolStripButton(null, Resources.Note_03, AboutClick, "_btnAbout");
			_splitContainer.Panel1.SuspendLayout();
			_splitContainer.Panel2.SuspendLayout();
			_splitContainer.SuspendLayout();
			_toolStrip.SuspendLayout();
			SuspendLayout();
			// 
			// _toolStrip
			// 
			_toolStrip.Items.AddRange(new ToolStripItem[] {
				_btnOpenFiles, _btnOpenFolder, _btnScan, new ToolStripSeparator(),
				_btnSaveSelected, _btnSaveAll, _btnBooklet, _btnPrint, new ToolStripSeparator(),
				_btnPrevious, _btnNext, _btnMoveBack, _btnMoveForward, new ToolStripSeparator(),
				_btnRotateLeft, _btnRotateRight, _btnRotate180, new ToolStripSeparator(),
				_btnDeleteSelected, _btnDeleteAll, new ToolStripSeparator(),
				_btnImageProcessing, _btnBlankPageCheck, _btnBarcodeSearch, new ToolStripSeparator(),
				_btnSettings, _btnActivation, _btnAbout });
			_toolStrip.LayoutStyle = ToolStripLayoutStyle.Flow;
			_toolStrip.Name = "_toolStrip";
			foreach (ToolStripItem item in _toolStrip.Items)
			{
				if (item is ToolStripButton)
					resources.ApplyResources(item, item.Name);
			}
			// 
			// _splitContainer
			// 
			_splitContainer.Dock = DockStyle.Fill;
			_splitContainer.Name = "_splitContainer";
			_splitContainer.Panel1.Controls.Add(_miniPreView);
			_splitContainer.Panel2.Controls.Add(_preView);
			// 
			// _miniPreView
			// 
			_miniPreView.Dock = DockStyle.Fill;
			_miniPreView.Name = "_miniPreView";
			_miniPreView.UseMouseWheelScrolling = true;
			_miniPreView.ResizeThumbnailImages += ResizeThumbnailImages;
			// 
			// _preView
			// 
			_preView.Dock = DockStyle.Fill;
			_preView.Name = "_preView";
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			ClientSize = new Size(1024, 700);
			Controls.Add(_splitContainer);
			Controls.Add(_toolStrip);
			Icon = Resources.Picture;
			Name = "MainForm";
			StartPosition = FormStartPosition.CenterScreen;
			_splitContainer.Panel1.ResumeLayout(false);
			_splitContainer.Panel2.ResumeLayout(false);
			_splitContainer.ResumeLayout(false);
			_toolStrip.ResumeLayout(false);
			_toolStrip.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}

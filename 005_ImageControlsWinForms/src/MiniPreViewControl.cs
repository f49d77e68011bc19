/*
 * Shows an ImageObjectManager's images as a thumbnail list in which each item's Tag holds an
 * ImageObject and its file name is a temp file from CreateAndGetTempFileName. Selection flows both
 * ways: OnSelectionChanged pushes the first selected object into ImageCollection.Current, and
 * ChangeSelectedItem selects an item from outside. The _changingSelection flag stops each
 * direction from re-entering the other. AddItem, AddItems and RemoveItems keep the list in step
 * with the manager, and OnItemCollectionChanged copies changes back only while OnDragDrop is
 * running. The dialog methods hand paths to the manager, and Ctrl plus the mouse wheel resizes
 * thumbnails.
 */
using CoreEngine;
using CoreEngine.ImageControls;
using ImageControls.WinForms.Properties;
using Manina.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace ImageControls.WinForms
{
    public class MiniPreViewControl : ImageListView, IMiniPreViewControl
    {
        /// <summary>
        /// Created lazily by the ImageManager getter. OnSelectionChanged and
        /// OnItemCollectionChanged read this field directly, so they do nothing until that getter
        /// has been used once.
        /// </summary>
        private ImageObjectManager _imageManager;
        /// <summary>
        /// Set in OnKeyDown while Ctrl is held and cleared in OnKeyUp; OnMouseWheel resizes
        /// thumbnails only while it is true.
        /// </summary>
        private bool _isCtrlPressed;
        //if true, can't proceed event action
        private bool safeUpdateImages;
        public event Action ResizeThumbnailImages;
        /// <summary>
        /// True while a selection change made by code is in progress, in either direction, so
        /// OnSelectionChanged and ChangeSelectedItem do not call back into each other.
        /// </summary>
        private bool _changingSelection;
        //prevent event firing while items are changing in case of drop or move action.
        private bool _listenItemCollectionChanged;
        private System.ComponentModel.IContainer components;
        public object locker = new object();

        public MiniPreViewControl()
            : base()
        {
            this.InitializeComponent();

            // ImageSize maps onto ThumbnailSize, so thumbnails start at 75 by 75 pixels.
            View = Manina.Windows.Forms.View.Thumbnails;
            ImageSize = new Size(75, 75);
        }

        [ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ImageObjectManager ImageManager
        {
            get
            {
                if (_imageManager == null)
                {
                    _imageManager = new ImageObjectManager();
                    _imageManager.MiniPreViewCtrl = this;
                    // Reading Handle creates the window handle if it does not exist yet, so the
                    // first access to ImageManager also forces handle creation.
                    _imageManager.OwnerPtr = new IntPtr?(this.Handle);
                }

                return _imageManager;
            }
            set
            {
                if (_imageManager != value)
                    _imageManager = value;
            }
        }

        public bool UseMouseWheelScrolling { get; set; }

        public Size ImageSize
        {
            get
            {
                return base.ThumbnailSize;
            }
            set
            {
                base.ThumbnailSize = value;
            }
        }

        public void DataBind(ImageObjectCollection imageCollection)
        {

        }

        public void ChangeSelectedItem(ImageObject itemToSelect)
        {
            // Returns at once if a selection change is already under way, for example when the
            // manager reacts to OnSelectionChanged by calling back here.
            if (_changingSelection)
                return;

            // Wrapped in a delegate so it can be marshalled to the UI thread. Through BeginInvoke
            // it runs later, and the caller returns before the selection has changed.
            Action action = () =>
            {
                try
                {
                    _changingSelection = true;
                    // Items are matched by reference on Tag. If the object is not shown, nothing
                    // changes and the finally block still clears the flag.
                    var item = Items.FirstOrDefault(i => i.Tag == itemToSelect);
                    if (item == null)
                        return;
                    //remove other selected items
                    foreach (var selectedItem in SelectedItems)
                    {
                        selectedItem.Selected = false;
                    }

                    // Focus goes to the control before the item is marked focused and selected, so
                    // the highlighted item is the keyboard focus too.
                    this.Focus();
                    item.Focused = true;
                    item.Selected = true;
                }
                finally
                {
                    _changingSelection = false;
                }
            };

            if (InvokeRequired)
                this.BeginInvoke(action);
            else
                action();
        }

        public List<ImageObject> GetSelectedImages()
        {
             // Only items whose Tag is an ImageObject are returned, in the order of SelectedItems.
             return SelectedItems.Where(i => i.Tag != null && i.Tag is ImageObject).Select(i => (ImageObject)i.Tag).ToList();
        }

        public List<ImageObject> GetAllImages()
        {
            List<ImageObject> list = new List<ImageObject>();

            var items = Items;
            if (items != null && items.Count > 0)
                foreach (var item in items)
                {
                    // Unlike GetSelectedImages, every Tag is cast without filtering, so each item
                    // is expected to carry an ImageObject.
                    list.Add(((ImageObject)item.Tag));
                }

            return list;
        }

        public void ScrollToItem(ImageObject addedImage)
        {
            // Scrolls only when an item with this exact object as its Tag exists; otherwise
            // nothing happens.
            var item = Items.FirstOrDefault(i => i.Tag == addedImage);
            if (item != null)
                EnsureVisible(item.Index);
        }

        /// <summary>
        /// Runs the action with safeUpdateImages set, so OnSelectionChanged ignores selection
        /// changes made during it. A nested call made while one is running returns without running
        /// its own action.
        /// </summary>
        public void SafeUpdateImages(Action action)
        {
            if (action == null)
                return;

            if (safeUpdateImages)
                return;

            safeUpdateImages = true;
            try
            {
                action();

                //if occured data change, then must update temp file name
                foreach (var item in SelectedItems.Where(i => i.Tag != null && i.Tag is ImageObject))
                {
                    item.FileName = (item.Tag as ImageObject).CreateAndGetTempFileName();
                    item.Update();
                }
            }
            catch
            {
                ;
            }
            finally
            {
                safeUpdateImages = false;
                this.Refresh();
            }
        }

        public void ResetItemsTitle()
        {
            foreach (var item in this.Items)
            {
                // Clearing Text removes each thumbnail's caption.
                item.Text = null;
            }
        }

        protected override void OnSelectionChanged(EventArgs eventArgs)
        {
            base.OnSelectionChanged(eventArgs);

            // Selection changes made inside SafeUpdateImages or by ChangeSelectedItem are not
            // passed on to the manager.
            if (safeUpdateImages || SelectedItems == null)
                return;

            if (_changingSelection)
                return;

            if (_imageManager == null || _imageManager.ImageCollection == null)
                return;

            // An empty collection clears Current even when items are still selected in the list.
            if (_imageManager.ImageCollection.Count == 0)
            {
                _imageManager.ImageCollection.Current = null;
                return;
            }

            if (SelectedItems.Count == 0)
                return;

            // When several items are selected, only the first one becomes Current.
            var obj = SelectedItems[0].Tag as ImageObject;
            if (obj == null)
                return;

            try
            {
                // Guards against the Current setter leading back into ChangeSelectedItem while
                // this assignment is in progress.
                _changingSelection = true;

                _imageManager.ImageCollection.Current = obj;
            }
            finally
            {
                _changingSelection = false;
            }

        }

        public void AddFromFileDialog()
        {
            OpenFileDialog openImageFileDialog = new OpenFileDialog();
            openImageFileDialog.Filter = "Images|*.jpg;*.jpeg;*.tiff;*.tif;*.png;*.pdf";
            openImageFileDialog.Multiselect = true;
            openImageFileDialog.RestoreDirectory = true;
            if (openImageFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                if (string.IsNullOrEmpty(openImageFileDialog.FileName) || openImageFileDialog.FileNames == null || openImageFileDialog.FileNames.Length == 0)
                    return;

                var localFile = openImageFileDialog.FileNames.ToArray();
                // Only a single chosen file is checked. A plain image passes, a PDF gets PageIndex
                // 1, a multipage TIFF gets 0, and anything else, or a constructor failure, shows
                // the error box. When several files are chosen, all of them are passed on
                // unchecked. The checked ImageObject is discarded, and AddImages receives only the
                // paths.
                if (localFile.Length == 1)//убеждаемся что выбранный файл действительно является файлом изображения
                {
                    try
                    {
                        ImageObject image = new ImageObject(localFile[0]);

                        if (!image.IsImage())
                        {
                            if (image.IsPdf())
                            {
                                image.PageIndex = 1;
                            }
                            else if (image.IsMultiTiff())
                            {
                                image.PageIndex = 0;
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                    }
                    catch
                    {
                        MessageBox.Show(this, Resources.InvalidImageFormat, Resources.Error, MessageBoxButtons.OK);
                        return;
                    }
                }

                //выполняем добавление изображений в коллекцию
                this.ImageManager.AddImages(localFile, true);
            }
        }

        public void SaveSelectedImages(bool saveAll = false)
        {
            // saveAll takes every item; otherwise only the selected items are used, and an empty
            // result returns without showing the dialog.
            var selectedImages = saveAll ? GetAllImages() : GetSelectedImages();
            if (selectedImages.Count == 0)
                return;

            var dialog = new SaveFileDialog()
            {
                Filter = "JPEG images|*.jpg|TIFF images|*.tiff|PDF files|*.pdf",
                Title = Resources.SavingImages
            };

            // With more than one image, two extra filter entries appear, which gives FilterIndex
            // values 4 and 5.
            if (selectedImages.Count > 1)//доступная фильтрация при множественном выборе
            {
                dialog.Filter += "|Multipage .tiff|*.tiff|Multipage .pdf|*.pdf";
            }

            if (dialog.ShowDialog(this) == DialogResult.OK || !string.IsNullOrEmpty(dialog.FileName))
            {
                // The delegate returns true once SaveImages has finished. Wait's result is cast to
                // bool, and true shows the success message.
                if ((bool)WaitingHelper.Wait(this, Resources.SavingImages + "...", false, false, new Func<bool>(() =>
                {
                    WaitingHelper.ChangeVisible(true);

                    // FilterIndex is 1-based and is cast straight to ImageTypeSettings, so the
                    // enum values must follow the filter order: 1 JPEG, 2 TIFF, 3 PDF, 4 multipage
                    // TIFF, 5 multipage PDF.
                    this.ImageManager.SaveImages(selectedImages, (ImageObjectManager.ImageTypeSettings)dialog.FilterIndex, dialog.FileName);

                    return true;
                })))//есть изменения
                {
                    MessageBox.Show(this, Resources.SaveSuccess, Resources.SavingImages, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        public string SaveToBookletImages(bool saveAll, string fromSourceFile, int leftMargin, int rightMargin)
        {
            // A non-empty fromSourceFile builds the booklet from that file and ignores the
            // selection. Otherwise the selected or all images are used, and an empty set returns
            // "".
            bool isFromFile = !string.IsNullOrEmpty(fromSourceFile);
            var selectedImages = isFromFile ? new List<ImageObject>() : saveAll ? GetAllImages() : GetSelectedImages();
            if (!isFromFile && selectedImages.Count == 0)
                return "";

            var dialog = new SaveFileDialog()
            {
                Filter = "Pdf file|*.pdf",
                Title = Resources.SavingPDFFile,
                FileName = "booklet.pdf"
            };

            // A cancelled dialog or an empty file name returns "" before any work starts.
            if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(dialog.FileName))
                return "";

            bool isSaved = (bool)WaitingHelper.Wait(this, Resources.BookletCreating + "...", false, false, new Func<bool>(() =>
            {
                WaitingHelper.ChangeVisible(true);

                if (isFromFile)
                {
                    this.ImageManager.CreateBookletFromFile(leftMargin, rightMargin, fromSourceFile, dialog.FileName);
                }
                else
                {
                    this.ImageManager.CreateBookletFromImages(leftMargin, rightMargin, selectedImages, dialog.FileName);
                }

                return true;
            }));

            if (isSaved)//есть изменения
            {
                MessageBox.Show(this, Resources.SaveSuccess, Resources.SavingImages, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            if (!isSaved)
                return "";

            // Returns the chosen path on success and "" in every other case, so callers test for
            // an empty string.
            return dialog.FileName;
        }

        /// <summary>
        /// lastSelectedPath is updated through ref: it becomes the chosen folder on OK and null on
        /// cancel, so the next call then opens at the dialog's default.
        /// </summary>
        public void AddFromFolderDialog(ref string lastSelectedPath)
        {
            var addImagesFromFolderDialog = new FolderBrowserDialog();
            // The previous folder is preselected only if it still exists.
            if (!string.IsNullOrEmpty(lastSelectedPath) && System.IO.Directory.Exists(lastSelectedPath))
                addImagesFromFolderDialog.SelectedPath = lastSelectedPath;
            addImagesFromFolderDialog.Description = Resources.SelectFolder;
            if (addImagesFromFolderDialog.ShowDialog(this) == DialogResult.OK)
            {
                lastSelectedPath = addImagesFromFolderDialog.SelectedPath;
                this.ImageManager.AddFolder(addImagesFromFolderDialog.SelectedPath);
            }
            else
            {
                lastSelectedPath = null;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (UseMouseWheelScrolling && _isCtrlPressed)
            {
                // Each wheel notch changes both sides by 20 pixels. For example, one notch up
                // (Delta 120 with the usual MouseWheelScrollDelta of 120) turns 75x75 into 95x95,
                // and Delta 60 gives 20*60/120 = 10 pixels through integer division.
                Size size = new Size(ThumbnailSize.Width + 20 * e.Delta / SystemInformation.MouseWheelScrollDelta, ThumbnailSize.Height + 20 * e.Delta / SystemInformation.MouseWheelScrollDelta);

                if (e.Delta > 0)
                {
                    // Growth is allowed while the width is below 160, so the last step can pass
                    // it: 155 becomes 175.
                    if (ImageSize.Width < 160)
                    {
                        this.ImageSize = size;

                        if (ResizeThumbnailImages != null)
                            ResizeThumbnailImages();

                        return;
                    }
                }
                else if (e.Delta < 0)
                {
                    // Shrinking is allowed only while both resulting sides stay positive, so a
                    // step that would reach zero falls through to normal scrolling.
                    if (size.Height > 0 && size.Width > 0)
                    {
                        this.ImageSize = size;

                        if (ResizeThumbnailImages != null)
                            ResizeThumbnailImages();

                        return;
                    }
                }
            }

            // Reached when the option is off, Ctrl is not held, or a size limit stops the resize.
            base.OnMouseWheel(e);//default scrolling
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Control.ModifierKeys reads the live modifier state rather than the key in e.
            if (UseMouseWheelScrolling && (Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                _isCtrlPressed = true;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // Any key release clears the flag, not only releasing Ctrl.
            if (UseMouseWheelScrolling && _isCtrlPressed)
            {
                _isCtrlPressed = false;
            }
        }

        public void AddItem(ImageObject io, int index)
        {
            // The object's temp file becomes the item's file name, and Tag links the item back to
            // the object for the lookups in this class.
            this.Items.Insert(index, new ImageListViewItem(io.CreateAndGetTempFileName()) { Tag = io});
        }

        public void AddItems(ImageObject[] ios)
        {
            this.Items.AddRange(ios.Select(io => new ImageListViewItem(io.CreateAndGetTempFileName()) { Tag = io }).ToArray());
        }

        public void RemoveItems(IEnumerable<ImageObject> objects)
        {
            foreach (var io in objects)
            {
                // Matched by reference; objects with no item are skipped.
                var removeItem = Items.Where(i => i.Tag == io).FirstOrDefault();
                if (removeItem != null)
                    Items.Remove(removeItem);
            }
        }

        /// <summary>
        /// Files dropped from outside are handed to the manager together with the drop position,
        /// which returns the addition to this control through the manager.
        /// </summary>
        protected override void OnDropFiles(DropFileEventArgs e)
        {
            this.ImageManager.AddImages(e.FileNames.ToArray(), true, e.Index);
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            // Collection changes are mirrored into the manager only while the base class handles a
            // drop, such as items being reordered by dragging.
            _listenItemCollectionChanged = true;
            try
            {
                base.OnDragDrop(e);
            }
            finally
            {
                _listenItemCollectionChanged = false;
            }
        }

        protected override void OnItemCollectionChanged(ItemCollectionChangedEventArgs e)
        {
            base.OnItemCollectionChanged(e);

            if (!_listenItemCollectionChanged)
                return;

            if (_imageManager != null)
            {
                var ic = e.Item.Tag as ImageObject;
                if (ic != null)
                    switch (e.Action)
                    {
                        case System.ComponentModel.CollectionChangeAction.Add:
                            // Inserts at the item's current index, so the manager's order follows
                            // the list's.
                            _imageManager.ImageCollection.Insert(e.Item.Index, ic);
                            break;
                        case System.ComponentModel.CollectionChangeAction.Remove:
                            _imageManager.ImageCollection.Remove(ic);
                            break;
                        default:
                            break;
                    }
            }
        }

        /// <summary>
        /// Moves the item at index1 to index2 rather than exchanging the two items. With A,B,C,
        /// Swap(0,2) removes A to give B,C and inserts it at 2 to give B,C,A. Out-of-range or equal
        /// indices do nothing. Because _listenItemCollectionChanged is false here, the manager's
        /// collection is not updated.
        /// </summary>
        public void Swap(int index1, int index2)
        {
            //защита от выхода за пределы
            if (index1 < 0 || index1 > Items.Count - 1 ||
                index2 < 0 || index2 > Items.Count - 1 ||
                index1 == index2)
                return;

            //перемещаем в порядке
            ImageListViewItem item1 = Items[index1];
            // The moved item is selected before the move.
            if (!item1.Selected)
                item1.Selected = true;
            Items.RemoveAt(index1);
            // The item's own adaptor is passed back in so it is reinserted with the same source.
            Items.Insert(index2, item1, item1.Adaptor);
            this.EnsureVisible(index2);
        }

        #region Component Designer generated code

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

        /// <summary>
        /// Enables dragging and dropping and allows the same file name on several items, and
        /// anchors the control to all four edges of its parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // betterListViewImg
            // 
            this.AllowDrag = true;
            this.AllowDrop = true;
            this.AllowDuplicateFileNames = true;
            this.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(237)))), ((int)(((byte)(247)))), ((int)(((byte)(238)))));
            this.Name = "betterListViewImg";
            this.Size = new System.Drawing.Size(564, 634);
            this.TabIndex = 1;
            this.ResumeLayout(false);

        }

        #endregion
    }
}

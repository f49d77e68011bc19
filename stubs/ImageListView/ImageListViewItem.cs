// Stand-in for the ImageListView thumbnail list control (Manina.Windows.Forms, not served): the list's
// item, its collection and the source that makes an item's thumbnail from its image file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

namespace Manina.Windows.Forms
{
    /// <summary>
    /// Элемент списка: файл изображения, миниатюра которого показывается в списке
    /// </summary>
    public class ImageListViewItem
    {
        private string _fileName;
        private string _text;
        private Image _thumbnail;
        internal ImageListView Owner;
        internal bool selected;

        public ImageListViewItem(string fileName)
        {
            _fileName = fileName;
            Adaptor = new ImageListViewItemAdaptor();
        }

        /// <summary>
        /// Файл изображения; при смене имени миниатюра строится заново
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName == value)
                    return;
                _fileName = value;
                Update();
            }
        }

        public object Tag { get; set; }

        /// <summary>
        /// Подпись под миниатюрой
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (Owner != null)
                    Owner.Invalidate();
            }
        }

        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected == value)
                    return;
                selected = value;
                if (Owner != null)
                    Owner.RaiseSelectionChanged();
            }
        }

        public bool Focused
        {
            get { return Owner != null && Owner.FocusedItem == this; }
            set
            {
                if (Owner == null)
                    return;
                if (value)
                    Owner.FocusedItem = this;
                else if (Owner.FocusedItem == this)
                    Owner.FocusedItem = null;
                Owner.Invalidate();
            }
        }

        /// <summary>
        /// Позиция в списке, -1 вне списка
        /// </summary>
        public int Index
        {
            get { return Owner == null ? -1 : Owner.Items.IndexOf(this); }
        }

        /// <summary>
        /// Источник миниатюры элемента
        /// </summary>
        public ImageListViewItemAdaptor Adaptor { get; internal set; }

        /// <summary>
        /// Перечитывает миниатюру из файла
        /// </summary>
        public void Update()
        {
            if (_thumbnail != null)
                _thumbnail.Dispose();
            _thumbnail = null;
            if (Owner != null)
                Owner.Invalidate();
        }

        internal Image GetThumbnail(Size size)
        {
            if (_thumbnail == null)
                _thumbnail = Adaptor.GetThumbnail(FileName, size);
            return _thumbnail;
        }
    }

    /// <summary>
    /// Источник миниатюры: читает файл изображения и уменьшает его до размера миниатюры
    /// </summary>
    public class ImageListViewItemAdaptor
    {
        internal Image GetThumbnail(string fileName, Size size)
        {
            try
            {
                // Файл читается целиком, чтобы не оставлять его занятым.
                using (var stream = new MemoryStream(File.ReadAllBytes(fileName)))
                using (var image = Image.FromStream(stream))
                {
                    double scale = Math.Min((double)size.Width / image.Width, (double)size.Height / image.Height);
                    var thumbnail = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                    using (var graphics = Graphics.FromImage(thumbnail))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(image, 0, 0, thumbnail.Width, thumbnail.Height);
                    }
                    return thumbnail;
                }
            }
            catch
            {
                // Нечитаемый файл показывается пустой ячейкой.
                return null;
            }
        }
    }

    /// <summary>
    /// Элементы списка; каждое добавление и удаление сообщается списку через OnItemCollectionChanged
    /// </summary>
    public class ImageListViewItemCollection : IEnumerable<ImageListViewItem>
    {
        private readonly List<ImageListViewItem> _items = new List<ImageListViewItem>();
        private readonly ImageListView _owner;

        internal ImageListViewItemCollection(ImageListView owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ImageListViewItem this[int index]
        {
            get { return _items[index]; }
        }

        public void Insert(int index, ImageListViewItem item)
        {
            Insert(index, item, item.Adaptor);
        }

        /// <summary>
        /// Отрицательный индекс добавляет в конец
        /// </summary>
        public void Insert(int index, ImageListViewItem item, ImageListViewItemAdaptor adaptor)
        {
            if (!_owner.AllowDuplicateFileNames && _items.Any(i => i.FileName == item.FileName))
                return;

            item.Adaptor = adaptor;
            item.Owner = _owner;
            _items.Insert(index < 0 ? _items.Count : index, item);
            _owner.RaiseItemCollectionChanged(CollectionChangeAction.Add, item);
        }

        public void AddRange(ImageListViewItem[] items)
        {
            foreach (var item in items)
                Insert(-1, item);
        }

        public bool Remove(ImageListViewItem item)
        {
            if (!_items.Remove(item))
                return false;

            item.Owner = null;
            _owner.RaiseItemCollectionChanged(CollectionChangeAction.Remove, item);
            return true;
        }

        public void RemoveAt(int index)
        {
            Remove(_items[index]);
        }

        internal int IndexOf(ImageListViewItem item)
        {
            return _items.IndexOf(item);
        }

        public IEnumerator<ImageListViewItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

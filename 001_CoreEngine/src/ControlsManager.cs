/*
 * Forwards current-image changes from one ImageObjectCollection to an optional preview control and
 * an optional thumbnail strip. Assigning ImageCollection moves the event subscription to the new
 * collection. Each change then calls SetImage on the preview and ChangeSelectedItem on the strip,
 * running each call on that control's UI thread when needed. The remaining methods hand their work
 * to the strip.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using CoreEngine.ImageControls;

namespace CoreEngine
{
    /// <summary>
    /// Связывает коллекцию изображений с элементами управления предпросмотра: при смене текущего
    /// изображения предпросмотр показывает его, а лента миниатюр выделяет
    /// </summary>
    public class ControlsManager
    {
        /// <summary>
        /// The only collection whose OnCurrentImageChangeEvent is subscribed here.
        /// </summary>
        private ImageObjectCollection _imageCollection;

        /// <summary>
        /// The other control is left null, and the change handler skips a null control.
        /// </summary>
        public ControlsManager(IMiniPreViewControl miniPreViewCtrl)
            : this(miniPreViewCtrl, null)
        {
        }

        public ControlsManager(IPreViewControl preViewCtrl)
            : this(null, preViewCtrl)
        {
        }

        public ControlsManager(IMiniPreViewControl miniPreViewCtrl, IPreViewControl preViewCtrl)
        {
            MiniPreViewCtrl = miniPreViewCtrl;
            PreViewCtrl = preViewCtrl;
        }

        /// <summary>
        /// Лента миниатюр
        /// </summary>
        public IMiniPreViewControl MiniPreViewCtrl { get; set; }

        /// <summary>
        /// Предпросмотр
        /// </summary>
        public IPreViewControl PreViewCtrl { get; set; }

        /// <summary>
        /// Коллекция изображений; смена текущего изображения передается элементам управления
        /// </summary>
        public ImageObjectCollection ImageCollection
        {
            get { return _imageCollection; }
            set
            {
                // Reassigning the same collection returns here, so the handler is not subscribed
                // twice and does not run twice per change.
                if (_imageCollection == value)
                    return;
                // Unsubscribing the old collection stops its changes from reaching these controls;
                // assigning null detaches completely.
                if (_imageCollection != null)
                    _imageCollection.OnCurrentImageChangeEvent -= OnCurrentImageChange;
                _imageCollection = value;
                if (_imageCollection != null)
                    _imageCollection.OnCurrentImageChangeEvent += OnCurrentImageChange;
            }
        }

        /// <summary>
        /// Requires a thumbnail strip, because MiniPreViewCtrl is used without a null check here
        /// and in RemoveItems.
        /// </summary>
        public void ScrollToItem(ImageObject item)
        {
            MiniPreViewCtrl.ScrollToItem(item);
        }

        /// <summary>
        /// Выбранные изображения ленты миниатюр; null без ленты
        /// </summary>
        public List<ImageObject> GetSelectedImages()
        {
            return MiniPreViewCtrl != null ? MiniPreViewCtrl.GetSelectedImages() : null;
        }

        public void RemoveItems(IEnumerable<ImageObject> items)
        {
            MiniPreViewCtrl.RemoveItems(items);
        }

        private void OnCurrentImageChange(ImageObject current, bool changed)
        {
            if (PreViewCtrl != null)
                OnControlThread(PreViewCtrl, () => PreViewCtrl.SetImage(current));
            if (MiniPreViewCtrl != null)
                OnControlThread(MiniPreViewCtrl, () => MiniPreViewCtrl.ChangeSelectedItem(current));
        }

        /// <summary>
        /// Выполняет действие в потоке элемента управления
        /// </summary>
        private static void OnControlThread(object ctrl, Action action)
        {
            // An implementation that is not a WinForms Control runs the action at once on the
            // calling thread. A Control called from another thread gets the action queued by
            // BeginInvoke, so the raiser does not wait for the update.
            var control = ctrl as Control;
            if (control != null && control.InvokeRequired)
                control.BeginInvoke(action);
            else
                action();
        }
    }
}

/*
 * Keeps an ordered list of images and a current-image cursor that callers step with ToNext and
 * ToPrevious or test with IsFirst and IsLast. Assigning a different Current raises
 * OnCurrentImageChangeEvent with the new image and true. The reordering methods move the current
 * image within the list but never reassign Current, so they raise no event, and CurPosition
 * follows the moved image. Positions come from IndexOf each time, so a Current that is null or not
 * in the list counts as -1.
 */
using System;
using System.Collections.Generic;

namespace CoreEngine
{
    /// <summary>
    /// Event list
    /// </summary>
    public class ImageObjectCollection: List<ImageObject>
    {
        #region Private fields

        private Action<ImageObject, bool> _onCurrentImageChangeEvent;
        private ImageObject _curImage;
        #endregion

        #region Constructors

        public ImageObjectCollection()
        {
            
        }
        #endregion

        #region Events

        public event Action<ImageObject, bool> OnCurrentImageChangeEvent
        {
            add
            {
                // The combined delegate is stored only if the field still holds the value that was
                // read; otherwise the loop retries with the newer value, so concurrent add and
                // remove calls do not drop handlers.
                Action<ImageObject, bool> temp = _onCurrentImageChangeEvent;
                Action<ImageObject, bool> comparand;
                do
                {
                    comparand = temp;
                    temp = System.Threading.Interlocked.CompareExchange(ref _onCurrentImageChangeEvent, (Action<ImageObject, bool>)Delegate.Combine(comparand, value), comparand);
                }
                while (temp != comparand);
            }
            remove
            {
                Action<ImageObject, bool> temp = _onCurrentImageChangeEvent;
                Action<ImageObject, bool> comparand;
                do
                {
                    comparand = temp;
                    temp = System.Threading.Interlocked.CompareExchange(ref _onCurrentImageChangeEvent, (Action<ImageObject, bool>)Delegate.Remove(comparand, value), comparand);
                }
                while (temp != comparand);
            }
        }
        #endregion

        public ImageObject Current
        {
            get { return this._curImage; }
            set
            {
                // The value is not checked against the list, so null or an image not in it is
                // stored and passed to handlers.
                if (this._curImage == value)
                    return;
                this._curImage = value;
                if (this._onCurrentImageChangeEvent != null)
                    _onCurrentImageChangeEvent(value,true);
            }
        }

        public int CurPosition
        {
            get 
            {
                if (Current == null)
                    return -1;
                return this.IndexOf(Current); 
            }
        }

        public bool ToNext()
        {
            // With no valid Current, cur is -1, so a non-empty list moves to its first item; with
            // Count 3, -1 < 2 holds and Current becomes this[0].
            int cur = this.IndexOf(Current);
            if (cur < Count - 1)
            {
                Current = this[cur + 1];
                return true;
            }
            return false;
        }
        public bool ToPrevious()
        {
            // A cur of -1 fails cur > 0, so without a valid Current this returns false.
            int cur = this.IndexOf(Current);
            if (cur > 0)
            {
                Current = this[cur - 1];
                return true;
            }
            return false;
        }

        public bool IsLast()
        {
            // Also true for an empty list, where -1 >= -1; IsFirst likewise returns true whenever
            // Current is missing.
            if (this.IndexOf(Current) >= this.Count - 1)
                return true;
            return false;
        }
        public bool IsFirst()
        {
            if (this.IndexOf(Current) <= 0)
                return true;
            return false;
        }

        private bool Swap(int index1, int index2)
        {
            if (index1 < 0 || index1 > this.Count - 1 || index2 < 0 || index2 > this.Count - 1 || index1 == index2)
                return false;
            ImageObject a = this[index1];
            this[index1] = this[index2];
            this[index2] = a;
            return true;
        }
        public bool MoveForwardCurrentImage()
        {
            if (Current == null || this.CurPosition >= Count - 1)
                return false;
            return Swap(this.CurPosition, this.CurPosition + 1);
        }
        public bool MoveBackCurrentImage()
        {
            if (Current == null || this.CurPosition <= 0)
                return false;
            return Swap(this.CurPosition, this.CurPosition - 1);
        }

        /// <summary>
        /// Переносит текущее изображение на указанную позицию (со сдвигом остальных), как
        /// MiniPreViewControl.Swap; вне диапазона ничего не делает
        /// </summary>
        public bool MoveToPosition(int position)
        {
            var cur = this.CurPosition;
            if (cur < 0 || position < 0 || position > Count - 1)
                return false;
            // The range check uses Count before removal, so position Count-1 becomes the new end
            // and Insert appends. Example: [A,B,C] with Current A and position 2 gives [B,C], then
            // [B,C,A].
            this.RemoveAt(cur);
            this.Insert(position, Current);
            return true;
        }
    }
}

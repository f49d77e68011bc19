/*
 * Provides an editable, bindable list of BaseObject items. Inserts, removals and replacements set
 * or clear each item's Parent and raise ListChanged. _list points at the collection itself, so
 * writes through _list and through List both pass the CollectionBase hooks OnInsertComplete,
 * OnRemoveComplete and OnSetComplete. Insert and Swap are built from those same single-slot
 * writes. Swap sets _isLocked so its intermediate writes stay silent, then raises one ItemMoved.
 * Sorting, searching and index members throw NotSupportedException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace CoreEngine
{
    public abstract class BaseObjectCollection<T> : System.Collections.CollectionBase, IList<T>, IBindingList where T : BaseObject, new()
    {
        #region IBindingList implementation
        private IList _list;
        private ListChangedEventHandler onListChanged;
        protected bool _isLocked = false;
        ListChangedEventArgs resetEvent = new ListChangedEventArgs(ListChangedType.Reset, -1);
        object _syncRoot = new object();
        private object _sync = new object();

        /// <summary>
        /// CollectionBase implements IList explicitly, so this alias lets writes through _list run
        /// the same validation and completion hooks as writes through List.
        /// </summary>
        public BaseObjectCollection()
        {
            _list = this;
        }

        /// <summary>
        /// Default factory for AddNew, relying on the new() constraint; subclasses can override it
        /// to build items differently.
        /// </summary>
        protected virtual T GenerateNewObject()
        {
            return Activator.CreateInstance<T>();
        }

        public object AddNew()
        {
            // Adding through List makes OnInsertComplete set the new item's Parent and raise
            // ItemAdded before the item is returned.
            T newObject = this.GenerateNewObject();
            this.List.Add(newObject);
            return newObject;
        }

        protected override void OnInsertComplete(int index, object value)
        {
            T item = (T)value;
            item.Parent = this;

            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            T item = (T)value;
            item.Parent = null;

            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            // Compares references, so writing the same instance back changes no Parent and raises
            // nothing. An old item that still stands at another index, as in Insert and Swap,
            // keeps its Parent.
            if (oldValue != newValue)
            {
                T oldItem = (T)oldValue;
                T newItem = (T)newValue;

                if (!_list.Contains(oldItem))
                    oldItem.Parent = null;

                newItem.Parent = this;

                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged,index));
            }
        }

        protected override void OnClearComplete()
        {
            // CollectionBase.Clear does not call OnRemoveComplete, so cleared items keep their
            // Parent; listeners get a single Reset with index -1, taken from the shared resetEvent
            // instance.
            OnListChanged(resetEvent);
        }

        public event ListChangedEventHandler ListChanged
        {
            add
            {
                onListChanged += value;
            }
            remove
            {
                onListChanged -= value;
            }
        }

        protected virtual void OnListChanged(ListChangedEventArgs ev)
        {
            // While _isLocked is set, as inside Swap, events are dropped, not queued; otherwise
            // handlers run under _sync, one notification at a time.
            if (_isLocked)
                return;

            if (onListChanged != null)
                lock (_sync)
                {
                    onListChanged(this, ev);
                }
        }

        public T this[int index]
        {
            get { return _list[index] as T; }
            // Replacing an item must go through List or _list instead, so that OnSetComplete
            // updates Parent and raises ItemChanged.
            set { throw new NotSupportedException(); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this._list.OfType<T>().GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            // An index below 0 or above Count is ignored without an error.
            if (index <= Count && index >= 0)
            {
                if (index == Count)
                {
                    List.Add(item);
                    return;
                }
                // The list grows by duplicating its last item, then shifts items right one write
                // at a time. Example: with [A,B,C], Insert(1,X) gives [A,B,C,C] and ItemAdded at
                // 3. At i=3, C is written over C and nothing is raised. At i=2 the list becomes
                // [A,B,B,C] with ItemChanged at 2. Writing X at 1 then gives [A,X,B,C] and
                // ItemChanged at 1.
                List.Add(List[Count - 1]);
                for (int i = Count - 1; i > index; i--)
                {
                    List[i] = List[i - 1];
                }
                List[index] = item;
            }
        }

        public bool Contains(T item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            this.List.Add(item);
        }

        public void AddRange(T[] items)
        {
            // A null or empty array is a no-op; otherwise each item is added separately and raises
            // its own ItemAdded.
            if (items == null || items.Length == 0)
            {
                return;
            }
            foreach (T item in items)
            {
                this.List.Add(item);
            }
        }

        public bool Remove(T item)
        {
            // The membership check returns false for a missing item, because CollectionBase's
            // Remove throws when the value is not found.
            if (!Contains(item))
                return false;
            this.List.Remove(item);
            return true;
        }

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        public bool AllowEdit
        {
            get { return true; }
        }

        public bool AllowNew
        {
            get { return true; }
        }

        public bool AllowRemove
        {
            get { return true; }
        }

        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotSupportedException();
        }

        public int Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException();
        }

        public bool IsSorted
        {
            get { throw new NotSupportedException(); }
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        public void RemoveSort()
        {
            throw new NotSupportedException();
        }

        public ListSortDirection SortDirection
        {
            get { return ListSortDirection.Ascending; }
        }

        public PropertyDescriptor SortProperty
        {
            get { throw new NotSupportedException(); }
        }

        public bool SupportsChangeNotification
        {
            get { return true; }
        }

        public bool SupportsSearching
        {
            get { return false; }
        }

        public bool SupportsSorting
        {
            get { return false; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public void CopyTo(Array array, int index)
        {
            // Copies through the typed indexer; the target needs room from index to index+Count-1,
            // or SetValue throws.
            for (int i = 0; i < this.Count; i++)
            {
                array.SetValue(this[i], index + i);
            }
        }

        public bool IsSynchronized
        {
            get { return true; }
        }

        public object SyncRoot
        {
            get { return _syncRoot; }
        }

        public void Swap(int index1, int index2)
        {
            if (index1 < 0 || index1 > this._list.Count - 1 || index2 < 0 || index2 > this._list.Count - 1 || index1 == index2)
            {
                return;
            }
           
            // Indexes out of range or equal return early. The first write leaves the item from
            // index2 in both slots, so OnSetComplete clears the Parent of the item from index1.
            // The second write puts that item back and sets its Parent again. The lock suppresses
            // both ItemChanged events, and finally releases it even if a write throws.
            _isLocked = true;
            try
            {
                T image1 = this[index1];
                _list[index1] = _list[index2];
                _list[index2] = image1;
              
            }
            finally
            {
                _isLocked = false;
            }

            // Raised after the lock is released, with index2 as the new index and index1 as the
            // old one.
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, index2, index1));
        }
        #endregion

    }
}

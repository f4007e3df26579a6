/*
 * A read-only list that loads items lazily from an IItemsProvider, for binding. Count asks the
 * provider once and keeps the answer. The indexer turns an index into a page number and an offset,
 * and GetPage fetches and keeps that whole page the first time it is used. Both caches share one
 * lock and are cleared together by Refresh, which then tells views through property and Reset
 * notifications. Search, copy and enumeration all read through the indexer, so they load every
 * page they pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Utilities.DataVirtualization
{
    /// <summary>
    /// A read-only list over an IItemsProvider: the count is asked once, items are fetched a page at a time when
    /// first read and kept until Refresh.
    /// </summary>
    public class VirtualizingCollection<T> : IList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged, IRefreshableVirtualizingCollection
    {
        /// <summary>
        /// Guards count and pages, and is also handed out as SyncRoot.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Key is the page number, value the page as the provider returned it; pages are only
        /// dropped by Refresh.
        /// </summary>
        private readonly Dictionary<int, IList<T>> pages = new Dictionary<int, IList<T>>();
        /// <summary>
        /// Captured on the constructing thread; it is null on threads without a context, and then
        /// Refresh raises its events inline.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        /// <summary>
        /// -1 means the count has not been asked yet.
        /// </summary>
        private int count = -1;

        public VirtualizingCollection(IItemsProvider<T> itemsProvider)
            : this(itemsProvider, 100)
        {
        }

        /// <summary>
        /// pageSize must be at least 1 because the indexer divides by it; the other constructor
        /// uses 100.
        /// </summary>
        public VirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize)
        {
            if (itemsProvider == null)
                throw new ArgumentNullException("itemsProvider");
            if (pageSize < 1)
                throw new ArgumentOutOfRangeException("pageSize");
            ItemsProvider = itemsProvider;
            PageSize = pageSize;
        }

        public IItemsProvider<T> ItemsProvider { get; private set; }

        public int PageSize { get; private set; }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Count
        {
            get
            {
                lock (sync)
                {
                    // The provider is asked inside the lock, so concurrent first reads make only
                    // one call; a negative answer is asked for again on every read.
                    if (count < 0)
                        count = ItemsProvider.FetchCount();
                    return count;
                }
            }
        }

        public T this[int index]
        {
            get
            {
                // Reading Count here may be the first call to the provider.
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index");
                // With PageSize 100, index 250 gives page 2 and offset 50, where page 2 covers
                // indexes 200 to 299.
                IList<T> page = GetPage(index / PageSize);
                int offset = index % PageSize;
                // the data may have shrunk since the count was read
                return offset < page.Count ? page[offset] : default(T);
            }
            set { throw new NotSupportedException(); }
        }

        private IList<T> GetPage(int pageIndex)
        {
            lock (sync)
            {
                IList<T> page;
                if (!pages.TryGetValue(pageIndex, out page))
                {
                    // For a count of 250, page 2 asks FetchRange(200, 100) and may get only 50
                    // items. A null result is kept as an empty page, so that page is not asked for
                    // again before Refresh and reads from it give default(T). The fetch runs
                    // inside the lock, so other reads wait for it.
                    page = ItemsProvider.FetchRange(pageIndex * PageSize, PageSize) ?? new List<T>();
                    pages[pageIndex] = page;
                }
                return page;
            }
        }

        /// <summary>
        /// Forgets the count and every page, so the next read asks the provider again, and tells the views.
        /// </summary>
        public void Refresh()
        {
            // Cleared under the lock so a concurrent read sees either the old caches or none; the
            // events are raised after the lock is released.
            lock (sync)
            {
                pages.Clear();
                count = -1;
            }
            // Post is asynchronous, so from another thread Refresh returns before the views are
            // told.
            if (context != null && SynchronizationContext.Current != context)
                context.Post(o => RaiseReset(), null);
            else
                RaiseReset();
        }

        private void RaiseReset()
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs("Count"));
                // The "Item[]" name makes bindings on the indexer read their values again.
                propertyChanged(this, new PropertyChangedEventArgs("Item[]"));
            }
            var collectionChanged = CollectionChanged;
            if (collectionChanged != null)
                collectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// A linear scan with the default comparer; it loads every page up to the match, or all of
        /// them and returns -1.
        /// </summary>
        public int IndexOf(T item)
        {
            var comparer = EqualityComparer<T>.Default;
            int total = Count;
            for (int i = 0; i < total; i++)
            {
                if (comparer.Equals(this[i], item))
                    return i;
            }
            return -1;
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        /// <summary>
        /// Writes Count items from arrayIndex on, so the array must have room for all of them.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            int total = Count;
            for (int i = 0; i < total; i++)
                array[arrayIndex + i] = this[i];
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Count is read once, but each item goes through the indexer, which checks the index
            // against the current Count.
            int total = Count;
            for (int i = 0; i < total; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// All mutators throw, matching IsReadOnly.
        /// </summary>
        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        #region IList

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            // A value that is not a T, null included, gives false without a scan, even when the
            // list holds null.
            return value is T && Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? IndexOf((T)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Array.SetValue needs an array whose element type accepts T.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            int total = Count;
            for (int i = 0; i < total; i++)
                array.SetValue(this[i], index + i);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // The same lock that guards the caches, so an outside lock on it blocks Count and page
            // loads.
            get { return sync; }
        }

        #endregion
    }
}

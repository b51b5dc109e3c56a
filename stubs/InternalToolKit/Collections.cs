// Stand-in for the outside InternalToolKit library: only the members the suite calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace InternalToolKit.Components.Collections
{
    /// <summary>
    /// An observable collection that any thread may change; its change events are raised on the
    /// thread (the UI's) that made it.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly object _lock = new object();

        public new void Add(T item) { lock (_lock) base.Add(item); }
        public new bool Remove(T item) { lock (_lock) return base.Remove(item); }
        public new void Clear() { lock (_lock) base.Clear(); }
        public new int Count { get { lock (_lock) return base.Count; } }

        public new T this[int index]
        {
            get { lock (_lock) return base[index]; }
            set { lock (_lock) base[index] = value; }
        }

        public int RemoveAll(Predicate<T> match)
        {
            lock (_lock)
            {
                int removed = 0;
                for (int i = base.Count - 1; i >= 0; i--)
                {
                    if (match(base[i]))
                    {
                        RemoveAt(i);
                        removed++;
                    }
                }
                return removed;
            }
        }

        public int FindIndex(Predicate<T> match)
        {
            lock (_lock)
            {
                for (int i = 0; i < base.Count; i++)
                {
                    if (match(base[i])) return i;
                }
                return -1;
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_context == null || _context == SynchronizationContext.Current) base.OnCollectionChanged(e);
            else _context.Send(_ => base.OnCollectionChanged(e), null);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_context == null || _context == SynchronizationContext.Current) base.OnPropertyChanged(e);
            else _context.Send(_ => base.OnPropertyChanged(e), null);
        }
    }
}

namespace InternalToolKit.Components.Collections.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items) action(item);
        }
    }
}

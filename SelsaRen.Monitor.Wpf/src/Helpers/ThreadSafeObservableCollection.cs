using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    /// <summary>
    /// ObservableCollection that may be changed from worker threads. Changes that raise
    /// notifications are applied on the WPF dispatcher (the one DispatcherHelper was initialized
    /// with, else the application's), or directly where there is none. The NoNotify/notify=false
    /// members raise nothing, so they are applied on the calling thread; the view sees them at the
    /// next notification, e.g. ForceNotifyCollectionChange.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object m_sync = new object();

        public ThreadSafeObservableCollection()
        {
        }

        public ThreadSafeObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Adds the item without a collection change notification.
        /// </summary>
        public void AddNoNotify(T item)
        {
            lock (m_sync)
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// Adds the items; with notify, one Reset notification follows. Null adds nothing.
        /// </summary>
        public void AddRange(IEnumerable<T> items, bool notify)
        {
            if (items == null)
            {
                return;
            }
            List<T> list = items.ToList();
            Apply(() =>
            {
                foreach (T item in list)
                {
                    Items.Add(item);
                }
            }, notify);
        }

        /// <summary>
        /// Removes the items; with notify, one Reset notification follows. Null removes nothing.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items, bool notify)
        {
            if (items == null)
            {
                return;
            }
            List<T> list = items.ToList();
            Apply(() =>
            {
                foreach (T item in list)
                {
                    Items.Remove(item);
                }
            }, notify);
        }

        /// <summary>
        /// Removes all items; with notify, a Reset notification follows.
        /// </summary>
        public void ClearCollection(bool notify)
        {
            Apply(() => Items.Clear(), notify);
        }

        /// <summary>
        /// Tells the bindings that the whole collection changed (Reset), e.g. after silent adds.
        /// </summary>
        public void ForceNotifyCollectionChange()
        {
            Apply(null, true);
        }

        protected override void InsertItem(int index, T item)
        {
            OnUiThread(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            OnUiThread(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            OnUiThread(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            OnUiThread(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            OnUiThread(() => base.ClearItems());
        }

        private void Apply(Action change, bool notify)
        {
            if (!notify)
            {
                lock (m_sync)
                {
                    change();
                }
                return;
            }

            OnUiThread(() =>
            {
                if (change != null)
                {
                    change();
                }
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        /// <summary>
        /// Runs the change under the collection's lock on the UI thread, waiting for it; without a
        /// running dispatcher it runs on the calling thread.
        /// </summary>
        private void OnUiThread(Action change)
        {
            Dispatcher dispatcher = DispatcherHelper.UIDispatcher ?? (Application.Current != null ? Application.Current.Dispatcher : null);
            if (dispatcher == null || dispatcher.HasShutdownStarted || dispatcher.CheckAccess())
            {
                lock (m_sync)
                {
                    change();
                }
                return;
            }

            dispatcher.Invoke(() =>
            {
                lock (m_sync)
                {
                    change();
                }
            });
        }
    }
}

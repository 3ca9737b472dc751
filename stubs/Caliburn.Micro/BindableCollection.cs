// Stand-in for Caliburn.Micro 3 (WPF MVVM framework): BindableCollection<T>, an ObservableCollection
// whose changes reach the UI thread. Written from the application's calls.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>
    /// Observable collection that is safe to change from the background workers of the
    /// application: every change is carried out on the UI thread, because WPF refuses collection
    /// notifications from other threads.
    /// </summary>
    public class BindableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Tells the bound views that the whole content may have changed (items changed in place).
        /// </summary>
        public void Refresh()
        {
            UIThread.Run(() =>
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        protected override void InsertItem(int index, T item)
        {
            UIThread.Run(() => base.InsertItem(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            UIThread.Run(() => base.SetItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            UIThread.Run(() => base.RemoveItem(index));
        }

        protected override void ClearItems()
        {
            UIThread.Run(() => base.ClearItems());
        }
    }

    /// <summary>
    /// Runs an action on the application's UI thread and waits for it; directly when there is no
    /// application or the caller already is on that thread.
    /// </summary>
    internal static class UIThread
    {
        public static void Run(Action action)
        {
            Application app = Application.Current;
            Dispatcher dispatcher = app == null ? null : app.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}

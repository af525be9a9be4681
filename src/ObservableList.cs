/*
 * Extends List<T> so that adding, inserting, removing or clearing items also raises
 * CollectionChanged and PropertyChanged, which lets bound UI refresh after each change. Each
 * public method changes the list first and then calls a private notifier, which builds the event
 * arguments and hands them to the two raisers at the end. These methods hide List<T> members
 * rather than override them, so only calls made through an ObservableList<T> reference raise
 * events; calls through a List<T> or interface reference change the list silently.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Pelviria
{
    //two observable interfaces are implemented here to make UI updates easier
    public class ObservableList<T> : List<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Delegates for  INotifyCollectionChanged and INotifyPropertyChanged Implementation
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region public override methods with Notification to the UI
        new public void Add(T value)
        {
            base.Add(value);
            this.OnNotifyAdd(value);
        }

        new public void Insert(int index, T value)
        {
            base.Insert(index, value);
            // The event carries the index, so listeners place the item where it was inserted.
            this.OnNotifyAdd(value, index);
        }

        new public void Clear()
        {
            base.Clear();
            this.OnNotifyClear();
        }

        /// <summary>
        /// Only the first equal item is removed, and listeners are notified only when an item was
        /// found and removed.
        /// </summary>
        new public bool Remove(T value)
        {
            bool returnedValue = base.Remove(value);
            if (returnedValue)
                this.OnNotifyRemove(value);
            return returnedValue;
        }
        #endregion

        #region private methods to call the event handlers
        /// <summary>
        /// Add passes the default index of -1, which NotifyCollectionChangedEventArgs treats as an
        /// unknown position.
        /// </summary>
        private void OnNotifyAdd(T value, int index = -1)
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, index));
            this.OnPropertyChanged(value.ToString());
        }

        private void OnNotifyClear()
        {
            // Reset tells listeners to reread the whole list, since a clear carries no list of
            // removed items.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            // An empty name makes OnPropertyChanged send an empty property name, which binding
            // engines read as all properties changed.
            this.OnPropertyChanged(string.Empty);
        }

        private void OnNotifyRemove(T value)
        {
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, value));
            this.OnPropertyChanged(value.ToString());
        }
        #endregion

        #region INotifyCollectionChanged and INotifyPropertyChanged Event handlers
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.CollectionChanged != null)
                foreach (NotifyCollectionChangedEventHandler handler in this.CollectionChanged.GetInvocationList())
                    handler(this, e);
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(string.IsNullOrEmpty(propertyName) ? "" : "Item[" + propertyName + "]"));
        }
        #endregion
    }
}

/*
 * Lets a bound list swap its whole content and raise one set of notifications instead of one per
 * item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Synovia.Core
{
    /// <summary>
    /// An observable collection whose content can be replaced with a single Reset notification.
    /// </summary>
    public class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Writes through the protected Items list, which raises no events, then signals Count, the
        /// indexer and a Reset; an empty sequence leaves an empty list with the same signals.
        /// </summary>
        public void Reset(IEnumerable<T> items)
        {
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}

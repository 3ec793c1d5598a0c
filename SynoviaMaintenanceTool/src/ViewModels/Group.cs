/*
 * Observable collection tagged with a key, for grouped lists.
 */
using System.Collections.Generic;
using DynamicData.Binding;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class Group<TKey, TItem> : ObservableCollectionExtended<TItem>
    {
        public Group(TKey key, IEnumerable<TItem> initialItems = null)
        {
            Key = key;
            if (initialItems == null)
            {
                return;
            }

            foreach (var item in initialItems)
            {
                // Adds to the inner list directly, so filling the group in the constructor raises
                // no change notifications.
                Items.Add(item);
            }
        }

        public TKey Key { get; protected set; }
    }
}

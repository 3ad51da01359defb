/*
 * Groups list view items. A group collection names its ListViewItemGroup with a display name and a
 * short name. A grouping source enumerates the groups, raises collection-changed events and finds
 * a group collection by its name.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MivoTro.Core
{
    public interface IListViewItemGroupCollection: System.Collections.ICollection
    {
        ListViewItemGroup Group { get; }

        string DisplayName { get; }

        string ShortName { get; }
    }

    public interface IListViewItemGroupingSource : System.Collections.IEnumerable, INotifyCollectionChanged
    {
        /// <summary>
        /// ShowEmptyGroup and ItemGroups can both be set by callers.
        /// </summary>
        bool ShowEmptyGroup { get; set; }

        ICollection<ListViewItemGroup> ItemGroups { get; set; }

        IListViewItemGroupCollection this[string groupName] { get; }
    }
}

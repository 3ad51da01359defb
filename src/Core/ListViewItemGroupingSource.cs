/*
 * Turns a flat list of items into named groups for a grouped ListView and keeps those groups
 * current as the items or the group definitions change. A caller-supplied selector maps each item
 * to a group name. The item goes to the group with that display name, else to the default group,
 * and is dropped when there is neither. Notified changes to Items or ItemGroups are applied piece
 * by piece, while reassigning either property or receiving a Reset rebuilds all groups.
 * Enumerating the source yields the groups themselves, and CollectionChanged reports changes to
 * that set of groups.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MivoTro.Core
{
    public class ListViewItemGroupingSource<TItem> : IListViewItemGroupingSource, INotifyCollectionChanged
    {
        /// <summary>
        /// One group as the ListView sees it: an observable list of its items, which raises its own
        /// change events, with the names forwarded from the wrapped definition for the header and
        /// jump-list bindings.
        /// </summary>
        private class ItemGroup : ObservableCollection<TItem>, IListViewItemGroupCollection
        {
            #region Properties
            
            public ListViewItemGroup Group { get; private set; }

            public string DisplayName
            {
                get { return Group.DisplayName; }
            }

            public string ShortName
            {
                get { return Group.ShortName; }
            }

            #endregion

            #region Constructors
            
            public ItemGroup(ListViewItemGroup listViewItemGroup)
            {
                Group = listViewItemGroup;
            }

            #endregion
        }

        #region Fields & properties
        
        private static ICollection<ListViewItemGroup> _emptyItemGroups = new Collection<ListViewItemGroup>();
        private static IEnumerable<TItem> _emptyItems = new TItem[0];

        /// <summary>
        /// Maps a display name to its group, the default group included. Dictionary.ContainsKey
        /// throws on a null key, so the selector must never return null. Dictionary.Add throws on a
        /// duplicate, so two groups sharing a display name cannot both be registered.
        /// </summary>
        private Dictionary<string, ItemGroup> _itemGroupLut = new Dictionary<string, ItemGroup>();
        /// <summary>
        /// Cached query over the non-empty groups, built by GetEnumerator and set to null whenever
        /// a group may have become empty or non-empty. The change handlers compare it before and
        /// after a change and raise Reset if a cached query was dropped; when nothing was cached
        /// beforehand, the comparison sees no difference.
        /// </summary>
        private IEnumerable<ItemGroup> _activeItemGroups;

        private ICollection<ListViewItemGroup> _itemGroups = _emptyItemGroups;
        private IEnumerable<TItem> _items = _emptyItems;

        private Func<TItem, string> _groupNameSelector;

        private bool _showEmptyGroup;
        public bool ShowEmptyGroup
        {
            get { return _showEmptyGroup; }
            set
            {
                // This changes which groups enumeration yields, so listeners get a Reset;
                // assigning the current value raises nothing.
                if (_showEmptyGroup != value)
                {
                    _showEmptyGroup = value;
                    _activeItemGroups = null;
                    OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        private ItemGroup _defaultGroup;
        public ListViewItemGroup DefaultGroup
        {
            get { return _defaultGroup?.Group; }
            set
            {
                // Reference comparison. A fresh ItemGroup is built around the new value and filled
                // from Items. The change is reported as Replace when an old and a new default both
                // exist, as Remove when the default is cleared, or as Add when there was none
                // before.
                if ((_defaultGroup?.Group) != value)
                {
                    var removedGroup = new List<ItemGroup>();
                    var newGroup = new List<ItemGroup>();

                    if (_defaultGroup != null)
                    {
                        _itemGroupLut.Remove(_defaultGroup.DisplayName);
                        removedGroup.Add(_defaultGroup);
                        _activeItemGroups = null;
                    }

                    if (value != null)
                    {
                        _defaultGroup = new ItemGroup(value);
                        // Throws if ItemGroups already defines a group with this display name,
                        // since both share the lookup.
                        _itemGroupLut.Add(_defaultGroup.DisplayName, _defaultGroup);
                        newGroup.Add(_defaultGroup);

                        RefreshDefaultItemGroup();
                        _activeItemGroups = null;
                    }
                    else
                    {
                        _defaultGroup = null;
                    }

                    if (removedGroup.Count > 0 && newGroup.Count > 0)
                    {
                        OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newGroup, removedGroup));
                    }
                    else if (removedGroup.Count > 0)
                    {
                        OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedGroup));
                    }
                    else if (newGroup.Count > 0)
                    {
                        OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newGroup));
                    }
                }
            }
        }

        public ICollection<ListViewItemGroup> ItemGroups
        {
            get { return _itemGroups; }
            set
            {
                // Reference comparison, so reassigning the same collection does nothing even if
                // its contents changed. Otherwise the change handler moves to the new collection
                // if it raises notifications, and all groups are rebuilt; the predefined
                // ReadOnlyCollection lists raise none.
                if (_itemGroups != value)
                {
                    var observableCollection = _itemGroups as INotifyCollectionChanged;
                    if (observableCollection != null)
                    {
                        observableCollection.CollectionChanged -= ItemGroups_CollectionChanged;
                    }

                    _itemGroups = value;

                    observableCollection = _itemGroups as INotifyCollectionChanged;
                    if (observableCollection != null)
                    {
                        observableCollection.CollectionChanged += ItemGroups_CollectionChanged;
                    }

                    ResetItemGrouping();
                }
            }
        }

        public IEnumerable<TItem> Items
        {
            get { return _items; }
            set
            {
                // Same pattern as ItemGroups: the handler follows the collection, and any new
                // collection triggers a full regrouping.
                if (_items != value)
                {
                    var observableCollection = _items as INotifyCollectionChanged;
                    if (observableCollection != null)
                    {
                        observableCollection.CollectionChanged -= Items_CollectionChanged;
                    }

                    _items = value;

                    observableCollection = _items as INotifyCollectionChanged;
                    if (observableCollection != null)
                    {
                        observableCollection.CollectionChanged += Items_CollectionChanged;
                    }

                    ResetItemGrouping();
                }
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        
        public IListViewItemGroupCollection this[string groupName]
        {
            // Unknown names give null; a null name throws, as Dictionary.ContainsKey rejects null
            // keys.
            get { return _itemGroupLut.ContainsKey(groupName) ? _itemGroupLut[groupName] : null; }
        }

        #endregion

        #region Constructors

        public ListViewItemGroupingSource(Func<TItem, string> groupNameSelector)
        {
            if (groupNameSelector == null)
            {
                throw new ArgumentNullException("groupNameSelector");
            }

            _groupNameSelector = groupNameSelector;

            // Initializes with predefined default and item groups.
            DefaultGroup = ListViewItemGroup.Other;
            ItemGroups = ListViewItemGroup.NumbersAlphabets;
            Items = new ObservableCollection<TItem>();
        }

        #endregion

        #region Public methods

        public IEnumerator GetEnumerator()
        {
            // With ShowEmptyGroup every registered group is yielded, empty ones included;
            // otherwise only groups with at least one item. The Where query is deferred, so counts
            // are read at enumeration time.
            if (_showEmptyGroup)
            {
                return _itemGroupLut.Values.GetEnumerator();
            }

            return (_activeItemGroups
                        ?? (_activeItemGroups = _itemGroupLut.Values.Where(itemGroup => itemGroup.Count > 0))
                    ).GetEnumerator();
        }

        #endregion

        #region Events

        #region OnItemGroupsCollectionChanged

        protected virtual void OnItemGroupsCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        #region ItemGroups_CollectionChanged

        private void ItemGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move has no case here, so a moved group definition changes nothing.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    {
                        // Taken before any change so the end of this branch can tell whether a
                        // group update dropped the cached non-empty query.
                        var prevActiveItemGroups = _activeItemGroups;
                        var removedGroup = new List<ItemGroup>();
                        var newGroup = new List<ItemGroup>();

                        if (e.OldItems != null)
                        {
                            foreach (ListViewItemGroup listViewItemGroup in e.OldItems)
                            {
                                ItemGroup itemGroup;
                                if ((itemGroup = RemoveItemGroup(listViewItemGroup)) != null)
                                {
                                    removedGroup.Add(itemGroup);
                                }
                            }
                        }
                        else if (e.OldStartingIndex >= 0)
                        {
                            // When the event gives an old index but no item list, every group from
                            // that index to the end of the current ItemGroups is removed.
                            var itemGroups = _itemGroups.ToArray();
                            for (int i = e.OldStartingIndex; i < itemGroups.Length; i++)
                            {
                                ItemGroup itemGroup;
                                if ((itemGroup = RemoveItemGroup(itemGroups[i])) != null)
                                {
                                    removedGroup.Add(itemGroup);
                                }
                            }
                        }

                        if (e.NewItems != null)
                        {
                            foreach (ListViewItemGroup listViewItemGroup in e.NewItems)
                            {
                                // AddItemGroup also takes matching items from the default group:
                                // with `*` holding an item the selector maps to "_", adding a
                                // group named "_" moves that item out of `*` into it.
                                newGroup.Add(AddItemGroup(listViewItemGroup));
                            }
                        }
                        else if (e.NewStartingIndex >= 0)
                        {
                            var itemGroups = _itemGroups.ToArray();
                            for (int i = e.NewStartingIndex; i < itemGroups.Length; i++)
                            {
                                newGroup.Add(AddItemGroup(itemGroups[i]));
                            }
                        }

                        // A changed set of non-empty groups is reported as Reset; otherwise the
                        // original action is echoed with the affected ItemGroup objects, and an
                        // add or remove that touched no group raises nothing.
                        if (prevActiveItemGroups != _activeItemGroups)
                        {
                            OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }
                        else
                        {
                            switch (e.Action)
                            {
                                case NotifyCollectionChangedAction.Add:
                                    if (newGroup.Count > 0)
                                    {
                                        OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(e.Action, newGroup));
                                    }
                                    break;
                                case NotifyCollectionChangedAction.Remove:
                                    if (removedGroup.Count > 0)
                                    {
                                        OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(e.Action, removedGroup));
                                    }
                                    break;
                                case NotifyCollectionChangedAction.Replace:
                                    if (newGroup.Count > 0 || removedGroup.Count > 0)
                                    {
                                        OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(e.Action, newGroup, removedGroup));
                                    }
                                    break;
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    ResetItemGrouping();
                    break;
            }
        }

        #endregion

        #region Items_CollectionChanged

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    {
                        // Items move one at a time through RemoveItem and AddItem; the groups
                        // raise their own change events, and this source adds only a Reset when
                        // the cached query was dropped.
                        var prevActiveItemGroups = _activeItemGroups;
                        
                        if (e.OldItems != null)
                        {
                            foreach (TItem item in e.OldItems)
                            {
                                RemoveItem(item);
                            }
                        }
                        else if (e.OldStartingIndex >= 0)
                        {
                            // With an old index but no item list, items from that index to the end
                            // of the current Items are taken out of their groups.
                            var items = _items.ToArray();
                            for (int i = e.OldStartingIndex; i < items.Length; i++)
                            {
                                RemoveItem(items[i]);
                            }
                        }

                        if (e.NewItems != null)
                        {
                            foreach (TItem item in e.NewItems)
                            {
                                AddItem(item);
                            }
                        }
                        else if (e.NewStartingIndex >= 0)
                        {
                            var items = _items.ToArray();
                            for (int i = e.NewStartingIndex; i < items.Length; i++)
                            {
                                AddItem(items[i]);
                            }
                        }

                        if (prevActiveItemGroups != _activeItemGroups)
                        {
                            OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    ResetItemGrouping();
                    break;
            }
        }

        #endregion

        #endregion

        #region Private methods
        
        /// <summary>
        /// Full rebuild: each defined group gets a fresh, empty ItemGroup, while the default group
        /// keeps its instance and is only cleared, so DefaultGroup keeps returning the same value.
        /// Each item then goes to its named group, else to the default group, else nowhere, and
        /// listeners always get a Reset at the end.
        /// </summary>
        private void ResetItemGrouping()
        {
            _activeItemGroups = null;

            _itemGroupLut.Clear();
            foreach (var listViewItemGroup in _itemGroups)
            {
                _itemGroupLut.Add(listViewItemGroup.DisplayName, new ItemGroup(listViewItemGroup));
            }
            // Add default group if existed.
            var defaultItemGroup = _defaultGroup;
            if (defaultItemGroup != null)
            {
                defaultItemGroup.Clear();
                // Throws if a defined group shares the default's display name.
                _itemGroupLut.Add(defaultItemGroup.DisplayName, defaultItemGroup);
            }

            foreach (var item in _items)
            {
                var itemGroupName = _groupNameSelector(item);
                if (_itemGroupLut.ContainsKey(itemGroupName))
                {
                    _itemGroupLut[itemGroupName].Add(item);
                }
                // Use default group if exists, otherwise skip item.
                else if (defaultItemGroup != null)
                {
                    defaultItemGroup.Add(item);
                }
            }

            OnItemGroupsCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Refills the default group with every item whose name is its own display name or has no
        /// registered group. Callers use it after groups come or go, since that changes which names
        /// lack a group.
        /// </summary>
        private void RefreshDefaultItemGroup()
        {
            var defaultItemGroup = _defaultGroup;
            if (defaultItemGroup != null)
            {
                defaultItemGroup.Clear();
                foreach (var item in _items)
                {
                    var itemGroupName = _groupNameSelector(item);
                    // With groups `#` and A to Z and default `*`, an item mapped to "?" lands
                    // here, while one mapped to "B" does not.
                    if (defaultItemGroup.DisplayName == itemGroupName || !_itemGroupLut.ContainsKey(itemGroupName))
                    {
                        defaultItemGroup.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a group for the definition and fills it by scanning all items; throws if the
        /// display name is already registered.
        /// </summary>
        private ItemGroup AddItemGroup(ListViewItemGroup listViewItemGroup)
        {
            var itemGroup = new ItemGroup(listViewItemGroup);
            _itemGroupLut.Add(listViewItemGroup.DisplayName, itemGroup);

            foreach (var item in _items)
            {
                var itemGroupName = _groupNameSelector(item);
                if (listViewItemGroup.DisplayName == itemGroupName)
                {
                    itemGroup.Add(item);
                }
            }

            var defaultItemGroup = _defaultGroup;
            if (defaultItemGroup != null)
            {
                // The default entry is removed and re-added after the new group, then refilled, so
                // items the new group now claims leave it.
                _itemGroupLut.Remove(defaultItemGroup.DisplayName);
                _itemGroupLut.Add(defaultItemGroup.DisplayName, defaultItemGroup);
                RefreshDefaultItemGroup();
            }

            // Only the new group starting non-empty clears the cache; the default group losing
            // items in the refill above does not.
            if (itemGroup.Count > 0)
            {
                _activeItemGroups = null;
            }

            return itemGroup;
        }

        /// <summary>
        /// Unregisters the group with this display name and returns it, or returns null when none
        /// is registered. Removing the default group this way leaves no default, so later unmatched
        /// items are dropped. Removing any other group sends its items to the default group through
        /// the refill.
        /// </summary>
        private ItemGroup RemoveItemGroup(ListViewItemGroup listViewItemGroup)
        {
            var groupName = listViewItemGroup.DisplayName;
            if (_itemGroupLut.ContainsKey(groupName))
            {
                var removedGroup = _itemGroupLut[groupName];
                _itemGroupLut.Remove(groupName);

                if (_defaultGroup == removedGroup)
                {
                    _defaultGroup = null;
                }
                else
                {
                    RefreshDefaultItemGroup();
                }

                if (removedGroup.Count > 0)
                {
                    _activeItemGroups = null;
                }

                return removedGroup;
            }
            return null;
        }

        /// <summary>
        /// Places one item in its named group, or in the default group when the name has no group;
        /// with no default the item is dropped. The cache is cleared only when that group goes from
        /// empty to non-empty.
        /// </summary>
        private void AddItem(TItem item)
        {
            var itemGroupName = _groupNameSelector(item);
            var itemGroup = _itemGroupLut.ContainsKey(itemGroupName) ? _itemGroupLut[itemGroupName] : _defaultGroup;
            if (itemGroup != null)
            {
                var count = itemGroup.Count;
                itemGroup.Add(item);
                if (count <= 0 && itemGroup.Count > 0)
                {
                    _activeItemGroups = null;
                }
            }
        }

        /// <summary>
        /// Looks the group up like AddItem, so the selector must give the same name as when the
        /// item was added or the wrong group is searched; ObservableCollection.Remove takes out the
        /// first equal item only.
        /// </summary>
        private void RemoveItem(TItem item)
        {
            var itemGroupName = _groupNameSelector(item);
            var itemGroup = _itemGroupLut.ContainsKey(itemGroupName) ? _itemGroupLut[itemGroupName] : _defaultGroup;
            if (itemGroup != null)
            {
                var count = itemGroup.Count;
                itemGroup.Remove(item);
                if (count > 0 && itemGroup.Count <= 0)
                {
                    _activeItemGroups = null;
                }
            }
        }

        #endregion
    }
}

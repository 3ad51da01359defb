/*
 * Detects changes in a value it can only read through a getter. CheckAndNotifyChanges re-reads the
 * value and compares it with the previous reading using the chosen equality rule. When the two
 * differ, it raises Changed with both values. Nothing checks on its own, so callers decide when to
 * check. The nested Group hands out one notifier per key: a Proxy until someone subscribes, then a
 * ChangedMonitor stored in the group's dictionary. That monitor is dropped again when its last
 * handler leaves, or when a check finds it has no subscribers.
 */
using MivoTro.EventArguments;
using MivoTro.ExtensionMethods;
using MivoTro.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoTro.Utility
{
	public class ObjectChangeMonitor<TObj> : IObjectChangedNotifier<TObj>
	{
		#region Events
		public event EventHandler<ObjectChangedEventArgs<TObj>> Changed
		{
			add { OnChangedEventHandlerAdded(value); }
			remove { OnChangedEventHandlerRemoved(value); }
		}
		WeakEvent<ObjectChangedEventArgs<TObj>>.Source _changedEvent = new WeakEvent<ObjectChangedEventArgs<TObj>>.Source();

		public bool HasEventSubscriber => _changedEvent.HandlerCount > 0;
		#endregion //Events

		readonly Func<TObj, TObj, bool> _equalComparer;
		readonly Func<TObj> _objectGetter;
		TObj _current;

		#region Constructors
		public ObjectChangeMonitor(Func<TObj> objectGetter)
		{
			_equalComparer = DefaultEqualComparer;
			_objectGetter = objectGetter;

			// Takes the first reading here, so the first check compares against this value. The
			// comparer overloads also read here through this(objectGetter) before they replace
			// _equalComparer.
			_current = _objectGetter();
		}

		public ObjectChangeMonitor(Func<TObj> objectGetter, IComparer<TObj> comparer) : this(objectGetter)
		{
			_equalComparer = CreateEqualComparer(comparer);
		}

		public ObjectChangeMonitor(Func<TObj> objectGetter, IEqualityComparer<TObj> comparer) : this(objectGetter)
		{
			_equalComparer = CreateEqualComparer(comparer);
		}

		public ObjectChangeMonitor(Func<TObj> objectGetter, Func<TObj, TObj, bool> comparer) : this(objectGetter)
		{
			_equalComparer = comparer;
		}
		#endregion //Constructors

		#region Methods
		public void CheckAndNotifyChanges()
		{
			// _current always holds the latest reading, even when no event is raised, so each
			// check compares only consecutive readings.
			TObj previous = _current;
			_current = _objectGetter();

			if (CheckChanges(previous, _current))
			{
				_changedEvent.RaiseEvent(this, new ObjectChangedEventArgs<TObj>(previous, _current));
			}
		}

		protected virtual bool CheckChanges(TObj previous, TObj current)
		{
			return !_equalComparer(previous, current);
		}

		protected virtual void OnChangedEventHandlerAdded(EventHandler<ObjectChangedEventArgs<TObj>> handler)
		{
			_changedEvent.Add(handler);
		}

		protected virtual void OnChangedEventHandlerRemoved(EventHandler<ObjectChangedEventArgs<TObj>> handler)
		{
			_changedEvent.Remove(handler);
		}

		static bool DefaultEqualComparer(TObj previous, TObj current)
		{
			// Covers two nulls and the same instance. For value types each cast boxes separately,
			// so this test is false and the Equals branch decides.
			if ((object)previous == (object)current)
			{
				return true;
			}
			else if (previous is null || current is null)
			{
				return false;
			}
			else
			{
				// previous is known to be non-null here, so Equals is called on the old value.
				return previous.Equals(current);
			}
		}

		static Func<TObj, TObj, bool> CreateEqualComparer(IComparer<TObj> comparer)
		{
			// Equal means Compare returns 0. For example, a comparer that orders strings by length
			// treats "ab" and "cd" as unchanged.
			return (previous, current) => comparer.Compare(previous, current) == 0;
		}

		static Func<TObj, TObj, bool> CreateEqualComparer(IEqualityComparer<TObj> comparer)
		{
			// Unequal hash codes short-circuit to "changed" without calling Equals.
			return (previous, current) =>
				(comparer.GetHashCode(previous) == comparer.GetHashCode(current)) && comparer.Equals(previous, current);
		}
		#endregion //Methods

		public class Group<TKey>
		{
			#region Internals
			readonly Dictionary<TKey, ChangedMonitor> _objectMonitorLut = new Dictionary<TKey, ChangedMonitor>();
			readonly Func<TKey, TObj> _objectGetter;
			readonly Func<TObj, TObj, bool> _equalComparer;
			#endregion //Internals

			#region Properties
			public IObjectChangedNotifier<TObj> this[TKey key]
			{
				get
				{
					// A key with no subscribers gets a fresh Proxy on each access; no entry is
					// added until a handler is attached.
					if (_objectMonitorLut.ContainsKey(key))
					{
						return _objectMonitorLut[key];
					}
					return new Proxy(this, key);
				}
			}
			#endregion //Properties

			#region Constructors
			public Group(Func<TKey, TObj> objectGetter)
			{
				_equalComparer = DefaultEqualComparer;
				_objectGetter = objectGetter;
			}

			public Group(Func<TKey, TObj> objectGetter, IComparer<TObj> comparer) : this(objectGetter)
			{
				_equalComparer = CreateEqualComparer(comparer);
			}

			public Group(Func<TKey, TObj> objectGetter, IEqualityComparer<TObj> comparer) : this(objectGetter)
			{
				_equalComparer = CreateEqualComparer(comparer);
			}

			public Group(Func<TKey, TObj> objectGetter, Func<TObj, TObj, bool> comparer) : this(objectGetter)
			{
				_equalComparer = comparer;
			}
			#endregion //Constructors

			#region Methods
			public void CheckAndNotifyChanges(TKey key)
			{
				// A monitor without subscribers is removed instead of checked, and keys that never
				// had a subscriber are ignored.
				if (_objectMonitorLut.ContainsKey(key))
				{
					if (_objectMonitorLut[key].HasEventSubscriber)
					{
						_objectMonitorLut[key].CheckAndNotifyChanges();
					}
					else
					{
						_objectMonitorLut.Remove(key);
					}
				}
			}

			public void CheckAndNotifyChanges()
			{
				List<TKey> needBeRemovedList = null;

				// Iterates over a copy because a Changed handler that unsubscribes removes its
				// monitor from _objectMonitorLut through ChangedMonitor. That would break
				// enumeration of the live collection.
				foreach (ChangedMonitor monitor in new List<ChangedMonitor>(_objectMonitorLut.Values))
				{
					if (monitor.HasEventSubscriber)
					{
						monitor.CheckAndNotifyChanges();
					}
					else
					{
						if (needBeRemovedList is null)
						{
							needBeRemovedList = new List<TKey>();
						}
						needBeRemovedList.Add(monitor.Key);
					}
				}

				// Removal waits until after the loop for the same reason.
				if (needBeRemovedList is object)
				{
					foreach (var key in needBeRemovedList)
					{
						_objectMonitorLut.Remove(key);
					}
				}
			}
			#endregion //Methods

			class ChangedMonitor : ObjectChangeMonitor<TObj>
			{
				public readonly Group<TKey> Group;
				public readonly TKey Key;

				/// <summary>
				/// The getter captures the key, so each monitor reads its own object through the
				/// group's shared getter.
				/// </summary>
				public ChangedMonitor(Group<TKey> group, TKey key) : base(() => group._objectGetter(key), group._equalComparer)
				{
					Group = group;
					Key = key;
				}

				protected override void OnChangedEventHandlerRemoved(EventHandler<ObjectChangedEventArgs<TObj>> handler)
				{
					base.OnChangedEventHandlerRemoved(handler);

					// Removing the last handler drops this monitor. A later subscription through a
					// Proxy then creates a new monitor, which takes a fresh first reading.
					if (!HasEventSubscriber)
					{
						Group._objectMonitorLut.Remove(Key);
					}
				}
			}

			class Proxy : IObjectChangedNotifier<TObj>
			{
				public readonly Group<TKey> Group;
				public readonly TKey Key;

				public Proxy(Group<TKey> group, TKey key)
				{
					Group = group;
					Key = key;
				}

				public event EventHandler<ObjectChangedEventArgs<TObj>> Changed
				{
					add
					{
						if (!Group._objectMonitorLut.ContainsKey(Key))
						{
							// Created on the first subscription, and the monitor's constructor
							// takes its initial reading at this point.
							Group._objectMonitorLut[Key] = new ChangedMonitor(Group, Key);
						}
						Group._objectMonitorLut[Key].Changed += value;
					}
					remove
					{
						if (Group._objectMonitorLut.ContainsKey(Key))
						{
							Group._objectMonitorLut[Key].Changed -= value;
						}
					}
				}
			}
		}
	}
}

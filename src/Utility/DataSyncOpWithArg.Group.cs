/*
 * Keeps one DataSyncOp per key and sends each op's local lookup, sync and notification hooks back
 * to the group together with that key. The indexer builds a DataSyncOpImpl on first use and caches
 * it, so repeated lookups of a key share one op and therefore one running sync task. Subclasses
 * implement the two keyed abstract methods. Each op raises the group's SyncBegin or SyncEnded
 * before its own events.
 */
using MivoTro.EventArguments;
using MivoTro.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MivoTro.Utility
{
	public abstract partial class DataSyncOp<TArg, TResult>
	{
		public abstract class Group<TKey>
		{
			#region Events
			public event EventHandler<SyncOpGroupEventArgs<TKey, TArg, TResult>> SyncBegin
			{
				add { _syncBeginEvent.Add(value); }
				remove { _syncBeginEvent.Remove(value); }
			}
			WeakEvent<SyncOpGroupEventArgs<TKey, TArg, TResult>>.Source _syncBeginEvent = new WeakEvent<SyncOpGroupEventArgs<TKey, TArg, TResult>>.Source();

			public event EventHandler<SyncOpGroupEventArgs<TKey, TArg, TResult>> SyncEnded
			{
				add { _syncEndedEvent.Add(value); }
				remove { _syncEndedEvent.Remove(value); }
			}
			WeakEvent<SyncOpGroupEventArgs<TKey, TArg, TResult>>.Source _syncEndedEvent = new WeakEvent<SyncOpGroupEventArgs<TKey, TArg, TResult>>.Source();
			#endregion //Events

			public DataSyncOp<TArg, TResult> this[TKey key]
			{
				get
				{
					// The lambda runs only for a key not yet in _syncOpLut. The new op receives
					// this group and the key, and later reads of the same key return that same op.
					return _syncOpLut.GetValueOrAddNew(key, k => new DataSyncOpImpl(this, k));
				}
			}
			readonly Dictionary<TKey, DataSyncOp<TArg, TResult>> _syncOpLut = new Dictionary<TKey, DataSyncOp<TArg, TResult>>();

			protected readonly Task<TResult> CompletedSyncTask;

			#region Constructors
			/// <summary>
			/// Wraps default(TResult) in a completed task: for example 0 when TResult is int, or
			/// null for reference types.
			/// </summary>
			public Group() : this(default(TResult)) { }

			public Group(TResult defaultCompletedResult)
				: this(Task.FromResult(defaultCompletedResult)) { }

			public Group(Task<TResult> defaultCompletedTask)
				=> CompletedSyncTask = defaultCompletedTask;

			#endregion //Constructors

			#region Methods
			protected abstract bool TryGetLocalResult(TKey key, TArg arg, out TResult result);

			protected abstract Task<TResult> InternalSyncOpAsync(TKey key, TArg arg);
			#endregion //Methods

			private class DataSyncOpImpl : DataSyncOp<TArg, TResult>
			{
				readonly Group<TKey> _group;
				readonly TKey _key;

				/// <summary>
				/// Every op in the group gets the group's shared CompletedSyncTask as its base
				/// default.
				/// </summary>
				public DataSyncOpImpl(Group<TKey> group, TKey key) : base(group.CompletedSyncTask)
				{
					_group = group;
					_key = key;
				}

				protected override Task<TResult> InternalSyncOpAsync(TArg arg)
				{
					return _group.InternalSyncOpAsync(_key, arg);
				}

				protected override bool TryGetLocalResult(TArg arg, out TResult result)
				{
					return _group.TryGetLocalResult(_key, arg, out result);
				}

				protected override void OnDataSycnBegin(TArg arg, Task<TResult> syncTask)
				{
					// Group subscribers are notified before this op's own SyncBegin subscribers,
					// and their event arguments also carry the key.
					_group._syncBeginEvent.RaiseEvent(this, new SyncOpGroupEventArgs<TKey, TArg, TResult>(_key, arg, syncTask));
					base.OnDataSycnBegin(arg, syncTask);
				}

				protected override void OnDataSycnEnded(TArg arg, Task<TResult> syncTask)
				{
					_group._syncEndedEvent.RaiseEvent(this, new SyncOpGroupEventArgs<TKey, TArg, TResult>(_key, arg, syncTask));
					base.OnDataSycnEnded(arg, syncTask);
				}
			}
		}
	}
}

/*
 * Coordinates getting a value that may be held locally or must come from an asynchronous sync
 * operation, so concurrent callers share one in-flight task instead of starting several.
 * Subclasses supply a local lookup and the sync operation. GetResultAsync tries the local value
 * first, then joins a running task, and otherwise starts a new one, raising begin and end events
 * around it. Group does the same for many keys: it creates one operation per key, which forwards
 * to the group's keyed abstract members and raises both the group's events and its own.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using MivoTro.ExtensionMethods;
using MivoTro.EventArguments;

namespace MivoTro.Utility
{
    
    public abstract class BaseDataSyncOp<TResult>
    {
        /// <summary>
        /// Reported as SyncTask whenever no sync has been started, so SyncTask is not null unless
        /// this default task was itself given as null.
        /// </summary>
        private readonly Task<TResult> CompletedSyncTask;
        private Task<TResult> _syncTask;
        public Task<TResult> SyncTask
        {
            get { return _syncTask ?? CompletedSyncTask; }
            protected set { _syncTask = value; }
        }

        /// <summary>
        /// True only while the latest started sync is unfinished; before any sync it reflects the
        /// default task, which from Task.FromResult is already complete.
        /// </summary>
        public bool IsSyncing => !SyncTask.IsCompleted;

        public BaseDataSyncOp() : this(default(TResult)) //Here to allow for the null base construction parameter use-case not easably covered otherwise.
        { }

        public BaseDataSyncOp(TResult defaultCompletedResult) : this(Task.FromResult(defaultCompletedResult))
        { }

        public BaseDataSyncOp(Task<TResult> defaultCompletedTask)
        {
            CompletedSyncTask = defaultCompletedTask;
        }
    }

    public abstract class DataSyncOp<TResult> : BaseDataSyncOp<TResult>
    {
        private WeakEvent<SyncOpEventArgs<TResult>>.Source 
            _syncBeginEvent = new WeakEvent<SyncOpEventArgs<TResult>>.Source(),
            _syncEndedEvent = new WeakEvent<SyncOpEventArgs<TResult>>.Source();

        public event EventHandler<SyncOpEventArgs<TResult>> SyncBegin
        {
            add { _syncBeginEvent.Add(value); }
            remove { _syncBeginEvent.Remove(value); }
        }
        public event EventHandler<SyncOpEventArgs<TResult>> SyncEnded
        {
            add { _syncEndedEvent.Add(value); }
            remove { _syncEndedEvent.Remove(value); }
        }

        /// <summary>
        /// Returns true with a result when no sync is needed; GetResultAsync then returns that
        /// result without touching SyncTask.
        /// </summary>
        protected abstract bool TryGetLocalResult(out TResult result);
        protected abstract Task<TResult> InternalSyncOpAsync();
        
        public DataSyncOp()
            : base()
        { }
        public DataSyncOp(TResult defaultCompletedResult)
            : base(defaultCompletedResult)
        { }
        public DataSyncOp(Task<TResult> defaultCompletedTask)
            : base(defaultCompletedTask)
        { }

        /** Starts a syncronization operation if inoperable. Does not need to be awaited. **/
        public void DoSync() { UpdateResultAsync(true); }

        /** Returns a task that is considered complete once the syncronous operation has completed. 
         *  Useful if an awaitable task is needed. 
         **/
        public Task UpdateResultAsync(bool forceResync) 
            => GetResultAsync(forceResync);

        /** Return the result of the Sync operation, Starting one if inoperative. Or if a Sync is 
         *  already in progress, simply return it's task result.
         **/
        public async Task<TResult> GetResultAsync(bool forceSync = false)
        {
            TResult result;
            // With forceSync true the local result is skipped, but a sync that is already running
            // is still joined rather than started anew.
            if(!forceSync && TryGetLocalResult(out result))
            {
                return result;
            }
            else if((SyncTask != null) && !SyncTask.IsCompleted)
            {
                return await SyncTask;
            }
            
            try
            {
                // The sync task is stored before the begin event is raised, so handlers and later
                // callers see it as running.
                this.SyncTask = InternalSyncOpAsync();
                OnDataSycnBegin(SyncTask);
                return await SyncTask;
            }
            finally
            {
                // Runs whether the sync succeeded or threw, and only for the caller that started
                // it; callers that joined a running task raise no events.
                OnDataSycnEnded(SyncTask);
            }
        }

        protected virtual void OnDataSycnBegin(Task<TResult> syncTask)
        {
            _syncBeginEvent.RaiseEvent(this, new SyncOpEventArgs<TResult>(syncTask));
        }
        protected virtual void OnDataSycnEnded(Task<TResult> syncTask)
        {
            _syncEndedEvent.RaiseEvent(this, new SyncOpEventArgs<TResult>(syncTask));
        }
        
        public abstract class Group<TKey>
        {
            private WeakEvent<SyncOpGroupEventArgs<TKey, TResult>>.Source
                _syncBeginEvent = new WeakEvent<SyncOpGroupEventArgs<TKey, TResult>>.Source(),
                _syncEndedEvent = new WeakEvent<SyncOpGroupEventArgs<TKey, TResult>>.Source();

            public event EventHandler<SyncOpGroupEventArgs<TKey, TResult>> SyncBegin
            {
                add { _syncBeginEvent.Add(value); }
                remove { _syncBeginEvent.Remove(value); }
            }

            public event EventHandler<SyncOpGroupEventArgs<TKey, TResult>> SyncEnded
            {
                add { _syncEndedEvent.Add(value); }
                remove { _syncEndedEvent.Remove(value); }
            }

            private readonly Dictionary<TKey, DataSyncOp<TResult>> _syncOpLut = new Dictionary<TKey, DataSyncOp<TResult>>();
            /// <summary>
            /// Handed to every per-key operation as its default task, so idle keys report the same
            /// completed result.
            /// </summary>
            protected readonly Task<TResult> CompletedSyncTask;

            /// <summary>
            /// The lookup table keeps one operation per key, and the factory builds it with this
            /// group and key, so requests for the same key reach the same operation and its
            /// in-flight task.
            /// </summary>
            public DataSyncOp<TResult> this[TKey key]
                => _syncOpLut.GetValueOrAddNew(key, k => new DataSyncOpImpl(this, k));

            protected abstract bool TryGetLocalResult(TKey key, out TResult result);
            protected abstract Task<TResult> InternalSyncOpAsync(TKey key);
            
            public Group()
                : this(default(TResult))
            { }
            public Group(TResult defaultCompletedResult)
                : this(Task.FromResult(defaultCompletedResult))
            { }
            public Group(Task<TResult> defaultCompletedTask)
            {
                CompletedSyncTask = defaultCompletedTask;
            }

            /// <summary>
            /// Forwards the abstract lookup and sync members to the owning group, passing its
            /// stored key.
            /// </summary>
            private class DataSyncOpImpl : DataSyncOp<TResult>
            {
                private readonly Group<TKey> _group;
                private readonly TKey _key;
                
                public DataSyncOpImpl(Group<TKey> group, TKey key)
                    : base(group.CompletedSyncTask)
                {
                    _group = group;
                    _key = key;
                }

                protected override Task<TResult> InternalSyncOpAsync()
                    => _group.InternalSyncOpAsync(_key);

                protected override bool TryGetLocalResult(out TResult result)
                    => _group.TryGetLocalResult(_key, out result);

                /// <summary>
                /// Group subscribers are notified before the operation's own subscribers, and the
                /// group event's args also carry the key.
                /// </summary>
                protected override void OnDataSycnBegin(Task<TResult> syncTask)
                {
                    _group._syncBeginEvent.RaiseEvent(this,
                        new SyncOpGroupEventArgs<TKey, TResult>(_key, syncTask));
                    base.OnDataSycnBegin(syncTask);                    
                }

                protected override void OnDataSycnEnded(Task<TResult> syncTask)
                {
                    _group._syncEndedEvent.RaiseEvent(this,
                        new SyncOpGroupEventArgs<TKey, TResult>(_key, syncTask));
                    base.OnDataSycnEnded(syncTask);
                }
            }
        }
    }
}

/*
 * Runs an asynchronous sync no more than once at a time. GetResultAsync first asks the subclass
 * for a local result. If there is none, it starts InternalSyncOpAsync, stores the task in SyncTask
 * and raises SyncBegin and SyncEnded around it. Callers that arrive while that task is running
 * await the same task instead of starting another. DoSync and UpdateResultAsync both lead into
 * GetResultAsync.
 */
using MivoTro.EventArguments;
using System;
using System.Threading.Tasks;

namespace MivoTro.Utility
{
	public abstract partial class DataSyncOp<TArg, TResult> : BaseDataSyncOp<TResult>
	{
		#region Events
		public event EventHandler<SyncOpEventArgs<TArg, TResult>> SyncBegin
		{
			add { _syncBeginEvent.Add(value); }
			remove { _syncBeginEvent.Remove(value); }
		}
		WeakEvent<SyncOpEventArgs<TArg, TResult>>.Source _syncBeginEvent = new WeakEvent<SyncOpEventArgs<TArg, TResult>>.Source();

		public event EventHandler<SyncOpEventArgs<TArg, TResult>> SyncEnded
		{
			add { _syncEndedEvent.Add(value); }
			remove { _syncEndedEvent.Remove(value); }
		}
		WeakEvent<SyncOpEventArgs<TArg, TResult>>.Source _syncEndedEvent = new WeakEvent<SyncOpEventArgs<TArg, TResult>>.Source();
		#endregion //Events

		#region Constructors
		public DataSyncOp() : base() { }

		public DataSyncOp(TResult defaultCompletedResult) : base(defaultCompletedResult) { }

		public DataSyncOp(Task<TResult> defaultCompletedTask) : base(defaultCompletedTask) { }
		#endregion //Constructors

		#region Methods
		protected abstract bool TryGetLocalResult(TArg arg, out TResult result);

		protected abstract Task<TResult> InternalSyncOpAsync(TArg arg);

		public void DoSync(TArg arg)
		{
			// Starts a forced sync and returns at once without waiting for it to finish.
			UpdateResultAsync(arg, true);
		}

		public Task UpdateResultAsync(TArg arg, bool forceResync)
		{
			return GetResultAsync(arg, forceResync);
		}

		public async Task<TResult> GetResultAsync(TArg arg, bool forceResync)
		{
			{//Step 1. Try get local results
				// forceResync only skips this lookup. It does not bypass a sync that is already
				// running (see Step 3).
				if (!forceResync && TryGetLocalResult(arg, out TResult result))
				{
					return result;
				}
			}

			if (SyncTask is null || SyncTask.IsCompleted)//Step 2. Sync Task is idie, prepare to begin new task
			{
				try
				{
					// Events fire only for the caller that starts the task; callers that join it
					// in Step 3 raise none.
					SyncTask = InternalSyncOpAsync(arg);

					OnDataSycnBegin(arg, SyncTask);

					return await SyncTask;
				}
				finally
				{
					// Runs whether the sync completes, faults or is cancelled, so SyncEnded
					// follows the SyncBegin raised above.
					OnDataSycnEnded(arg, SyncTask);
				}
			}
			else//Step 3. Sync Task is running, wait.
			{
				// Example: a second call with a different arg made during the first sync awaits
				// here and returns the first call's result, and its own arg goes unused.
				return await SyncTask;
			}

		}

		protected virtual void OnDataSycnBegin(TArg arg, Task<TResult> syncTask)
		{
			_syncBeginEvent.RaiseEvent(this, new SyncOpEventArgs<TArg, TResult>(arg, syncTask));
		}

		protected virtual void OnDataSycnEnded(TArg arg, Task<TResult> syncTask)
		{
			_syncEndedEvent.RaiseEvent(this, new SyncOpEventArgs<TArg, TResult>(arg, syncTask));
		}
		#endregion //Methods
	}
}

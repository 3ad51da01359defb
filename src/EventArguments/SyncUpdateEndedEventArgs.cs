/*
 * Event data for a finished update, copied from the completed task: whether it was canceled or
 * faulted, and its exception.
 */
using System;
using System.Threading.Tasks;

namespace MivoTro.EventArguments
{
    public class SyncUpdateEndedEventArgs : EventArgs
    {
        #region Properties

        public AggregateException Exception { get; private set; }

        public bool IsCanceled { get; private set; }

        public bool IsFaulted { get; private set; }
        #endregion

        #region Constructors
        
        public SyncUpdateEndedEventArgs(Task updateTask)
        {
            // Throws for a task that has not completed, so the copied flags are final; Exception
            // is null unless the task faulted.
            if (!updateTask.IsCompleted)
            {
                throw new ArgumentException("Supplied task has not yet complete.", "updateTask");
            }

            IsCanceled = updateTask.IsCanceled;
            IsFaulted = updateTask.IsFaulted;
            Exception = updateTask.Exception;
        }

        #endregion
    }

    public class SyncUpdateEndedEventArgs<TResult> : SyncUpdateEndedEventArgs
    {
        #region Properties

        public Task<TResult> UpdateTask { get; private set; }

        #endregion

        #region Constructors
        
        /// <summary>
        /// Keeps the task itself too, so handlers can read Result, which throws if the task faulted
        /// or was canceled.
        /// </summary>
        public SyncUpdateEndedEventArgs(Task<TResult> updateTask) : base(updateTask)
        {
            UpdateTask = updateTask;
        }

        #endregion
    }
}

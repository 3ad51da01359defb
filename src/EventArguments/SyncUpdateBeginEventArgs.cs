/*
 * Event data for the start of an update, carrying the task that performs it so handlers can await
 * or observe it; the generic variant carries a task with a result. The task is set once in the
 * constructor.
 */
using System;
using System.Threading.Tasks;

namespace MivoTro.EventArguments
{
    public class SyncUpdateBeginEventArgs : EventArgs
    {
        #region Properties

        public Task UpdateTask { get; private set; }

        #endregion

        #region Constructors
        
        public SyncUpdateBeginEventArgs(Task updateTask)
        {
            UpdateTask = updateTask;
        }

        #endregion
    }

    public class SyncUpdateBeginEventArgs<TResult> : EventArgs
    {
        #region Properties

        public Task<TResult> UpdateTask { get; private set; }

        #endregion

        #region Constructors
        
        public SyncUpdateBeginEventArgs(Task<TResult> updateTask)
        {
            UpdateTask = updateTask;
        }

        #endregion
    }
}

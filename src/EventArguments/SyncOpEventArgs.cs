/*
 * Event data that exposes a synchronization task so handlers can await or observe its result; the
 * two-parameter variant also keeps the argument the operation started with and passes the task to
 * its base.
 */
using System;
using System.Threading.Tasks;

namespace MivoTro.EventArguments
{
    public class SyncOpEventArgs<TResult> : EventArgs
    {
        public Task<TResult> SyncTask { get; private set; }

        public SyncOpEventArgs(Task<TResult> syncTask)
        {
            SyncTask = syncTask;
        }
    }

    public class SyncOpEventArgs<TArg, TResult> : SyncOpEventArgs<TResult>
    {
        public TArg Arg { get; private set; }

        public SyncOpEventArgs(TArg arg, Task<TResult> syncTask)
            : base(syncTask)
        {
            Arg = arg;
        }
    }
}

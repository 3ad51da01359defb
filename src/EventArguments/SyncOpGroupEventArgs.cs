/*
 * Adds a Key to the sync operation event arguments of SyncOpEventArgs, in one variant with a
 * result task and one that also carries an argument; the key is set once in the constructor.
 */
using System.Threading.Tasks;

namespace MivoTro.EventArguments
{
    public class SyncOpGroupEventArgs<TKey, TResult> : SyncOpEventArgs<TResult>
    {
        #region Properties

        public TKey Key { get; private set; }

        #endregion

        #region Constructors

        public SyncOpGroupEventArgs(TKey key, Task<TResult> syncTask) : base(syncTask)
        {
            Key = key;
        }

        #endregion
    }

    public class SyncOpGroupEventArgs<TKey, TArg, TResult> : SyncOpEventArgs<TArg, TResult>
    {
        #region Properties

        public TKey Key { get; private set; }

        #endregion

        #region Constructors

        public SyncOpGroupEventArgs(TKey key, TArg arg, Task<TResult> syncTask) : base(arg, syncTask)
        {
            Key = key;
        }

        #endregion
    }
}

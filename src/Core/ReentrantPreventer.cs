/*
 * Runs an action unless an earlier call on this instance is still running, in which case the call
 * returns without running it. The flag is cleared in finally, so an exception still reopens the
 * guard, and GuardAsync holds it until the awaited task ends.
 */
using System;
using System.Threading.Tasks;

namespace MivoTro.Core
{
    public class ReentrantPreventer
    {
        #region Properties

        public bool IsGuarding { get; private set; }

        #endregion

        #region Public methods

        public void Guard(Action action)
        {
            if (IsGuarding)
            {
                return;
            }

            try
            {
                IsGuarding = true;
                action();
            }
            finally
            {
                IsGuarding = false;
            }
        }

        public async Task GuardAsync(Func<Task> action)
        {
            if (IsGuarding)
            {
                return;
            }

            try
            {
                IsGuarding = true;
                await action();
            }
            finally
            {
                IsGuarding = false;
            }
        }

        #endregion
    }
}

/*
 * Process-wide, non-reentrant flag that lets only one navigation run at a time; a failed
 * ObtainLock returns false at once instead of waiting.
 */
namespace MivoTro.ViewFactory
{
    public static class NavigationLock
    {
        private static readonly object _padLock = new object();

        public static string LockedBy { get; private set; }

        public static bool Locked { get; private set; }

        public static bool ObtainLock(string viewName)
        {
            lock(_padLock)
            {
                if(Locked)
                {
                    return false;
                }
                Locked = true;
                LockedBy = viewName;
                return true;
            }
        }

        /// <summary>
        /// Releases the lock whichever caller obtained it, since LockedBy only records a label;
        /// returns false if nothing was held.
        /// </summary>
        public static bool ReleaseLock()
        {
            lock(_padLock)
            {
                if(Locked)
                {
                    LockedBy = string.Empty;
                    Locked = false;
                    return true;
                }
                return false;
            }
        }
    }
}

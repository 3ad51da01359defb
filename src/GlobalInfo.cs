/*
 * Holds an app-wide version set through Init; Version returns null until Init has run.
 */
using System;

namespace MivoTro
{
    public static class GlobalInfo
    {
        static Version _version;

        public static void Init(Version version)
        {
            _version = version;
        }

        public static Version Version
        {
            get
            {
                return _version;
            }
        }
    }
}

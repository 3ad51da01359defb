/*
 * Exception for biometric operations that stores a cancelled flag alongside its message.
 */
using System;

namespace MivoTro.Exceptions
{
    public class BiometricsException : Exception
    {
        public bool IsCancelled { get; private set; }

        public BiometricsException(bool isCancelled, string message)
            : base(message)
        {
            IsCancelled = isCancelled;
        }
    }
}

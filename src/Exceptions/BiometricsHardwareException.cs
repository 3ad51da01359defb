/*
 * Exception for biometric hardware problems, constructible with or without a message.
 */
using System;

namespace MivoTro.Exceptions
{
    public class BiometricsHardwareException : Exception
    {
        public BiometricsHardwareException()
        {
        }

        public BiometricsHardwareException(string message)
            : base(message)
        { }
    }
}

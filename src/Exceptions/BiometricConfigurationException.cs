/*
 * Exception for biometric configuration problems, constructible with or without a message.
 */
using System;

namespace MivoTro.Exceptions
{
    public class BiometricConfigurationException : Exception
    {
        public BiometricConfigurationException()
        {
        }

        public BiometricConfigurationException(string message)
            : base(message)
        { }
    }
}

/*
 * Wraps the exception that caused registration info to be rejected, under a fixed message.
 */
using System;

namespace MivoTro.Exceptions
{
    public class UnsupportedRegistrationInfoException : Exception
    {
        public UnsupportedRegistrationInfoException(Exception innerException)
            : base("Unsupported registration info.", innerException)
        {
        }
    }
}

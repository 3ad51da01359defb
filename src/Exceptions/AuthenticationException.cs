/*
 * Exception for authentication failures, with the three usual constructors: no message, a message,
 * or a message plus the underlying cause.
 */
using System;

namespace MivoTro.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException()
        {
        }

        public AuthenticationException(string message)
            : base(message)
        {
        }

        public AuthenticationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

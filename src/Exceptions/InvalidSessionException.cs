/*
 * Exception with a fixed message; IsUnauthorized is true for HTTP 401 and false for status 558 in
 * EnsureSuccessCodeAsync.
 */
using System;

namespace MivoTro.Exceptions
{
    public class InvalidSessionException : Exception
    {
        public bool IsUnauthorized { get; private set; }

        public InvalidSessionException(bool isUnauthorized)
            : base("Session is invalid.")
        {
            IsUnauthorized = isUnauthorized;
        }
    }
}

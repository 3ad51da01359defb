/*
 * General service exception, constructible with or without a message.
 */
using System;

namespace MivoTro.Exceptions
{
    public class ServiceException : Exception
    {
        public ServiceException()
        {
        }

        public ServiceException(string message) 
            : base(message)
        {
        }
    }
}

/*
 * Base exception for connector service failures; IncompatibleHostVersionException derives from it,
 * so catching this type also catches that one.
 */
using System;

namespace MivoTro.Exceptions
{
    public class ConnectorServiceException : Exception
    {
        public ConnectorServiceException()
        {
        }

        public ConnectorServiceException(string message) 
            : base(message)
        {
        }

        public ConnectorServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

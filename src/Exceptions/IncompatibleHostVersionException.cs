/*
 * Connector service exception for an incompatible host version; because it derives from
 * ConnectorServiceException, handlers catching that base type also receive this one.
 */
using System;

namespace MivoTro.Exceptions
{
    public class IncompatibleHostVersionException : ConnectorServiceException
    {
        public IncompatibleHostVersionException()
        {
        }

        public IncompatibleHostVersionException(string message)
            : base(message)
        {
        }

        public IncompatibleHostVersionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

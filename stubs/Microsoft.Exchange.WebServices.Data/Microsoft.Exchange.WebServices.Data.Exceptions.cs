// Stand-in for the exceptions of the EWS Managed API (Microsoft.Exchange.WebServices.Data).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A failure reported by (or on the way to) the Exchange server.</summary>
    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException(string message) : base(message)
        {
        }

        public ServiceRemoteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>The request did not reach the server or got no answer; the cause is the inner exception.</summary>
    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>The server answered the request with an error code.</summary>
    public class ServiceResponseException : ServiceRemoteException
    {
        public ServiceResponseException(ServiceError errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ServiceError ErrorCode { get; }
    }

    /// <summary>The server does not speak the Exchange version the request was written for.</summary>
    public class ServiceVersionException : ServiceRemoteException
    {
        public ServiceVersionException(string message) : base(message)
        {
        }
    }

    /// <summary>Update could not delete an attachment of the item (it was no longer on the server).</summary>
    public class DeleteAttachmentException : ServiceRemoteException
    {
        public DeleteAttachmentException(string message) : base(message)
        {
        }
    }

    /// <summary>A property was read that was neither loaded nor assigned, or that the server did not return.</summary>
    public class ServiceObjectPropertyException : Exception
    {
        public ServiceObjectPropertyException(string message, PropertyDefinitionBase propertyDefinition)
            : base(message + " Property: " + propertyDefinition)
        {
            PropertyDefinition = propertyDefinition;
        }

        internal PropertyDefinitionBase PropertyDefinition { get; }
    }
}

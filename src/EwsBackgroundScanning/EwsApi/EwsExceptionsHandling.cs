/*
 * Sorts EWS failures into expected ones and the rest. Expected ones are a vanished mailbox, item
 * or attachment, an oversized message, or failed content conversion. Both public methods share one
 * classifier that returns a verdict and a log text. One method only answers the question; the
 * other also writes the text as information through the given logger, so the caller gets a logged
 * verdict in a single call.
 */
using System;
using Common.Helpers;
using Enterprise.Common.Logging;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
    public static class EwsExceptionsHandling
    {
        public static bool IsExpectedException(this Exception exception)
        {
            string message;
            // Classification only: the message text is computed and then dropped.
            return HandleExpectedException(exception, out message);
        }

        public static bool TryHandleExpectedException(Exception exception, IComponentLogger componentLogger)
        {
            string message;
            var result = HandleExpectedException(exception, out message);

            if (result)
            {
                componentLogger.WriteInformation(message);
            }

            return result;
        }

        private static bool HandleExpectedException(Exception exception, out string message)
        {
            message = String.Empty;
            var serviceResponseException = exception as ServiceResponseException;
            // Any exception other than a service response exception gets NoError, so among the
            // checks below only the DeleteAttachmentException test can match it. For example, a
            // timeout exception returns false.
            var errorCode = serviceResponseException != null ? serviceResponseException.ErrorCode : ServiceError.NoError;

            if(errorCode == ServiceError.ErrorNonExistentMailbox)
            {
                message = "Mailbox not found. Probably it was removed.";
                return true;
            }
            if (errorCode == ServiceError.ErrorItemNotFound)
            {
                message = "Item not found. Probably the message was moved.";
                return true;
            }
            // A DeleteAttachmentException counts as a missing attachment whatever its error code.
            var deleteAttachmentException = exception as DeleteAttachmentException;
            if(errorCode == ServiceError.ErrorInvalidAttachmentId || deleteAttachmentException != null)
            {
                message = "Attachment not found. Probably the message was moved.";
                return true;
            }
            if (errorCode == ServiceError.ErrorMessageSizeExceeded)
            {
                message = "The message exceeds the maximum supported size.";
                return true;
            }
            if (errorCode == ServiceError.ErrorMimeContentConversionFailed)
            {
                message = "Mime content of the message could not be converted.";
                return true;
            }
            if (errorCode == ServiceError.ErrorContentConversionFailed)
            {
                message = "Content of the message could not be converted.";
                return true;
            }

            // Unlisted codes, NoError included, leave the message empty and report the exception
            // as unexpected.
            return false;
        }
    }
}

/*
 * Wraps the component logger for message-part enumeration. Found items and attachments are written
 * as verbose lines, and each exception is preceded by an information line naming its item.
 * Attachment lines show the attachment's runtime type name and its name, or "unnamed" when the
 * name is empty.
 */
using Enterprise.Common.Logging;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	internal sealed class MessagePartsEnumeratorLogger
	{
		private readonly IComponentLogger _componentLogger;

		public MessagePartsEnumeratorLogger(
			IComponentLogger componentLogger)
		{
			_componentLogger = componentLogger;
		}

		public void LogAttachment(EwsApi.IEwsAttachment attachment)
		{
			_componentLogger.WriteVerbose("Attachment found: [" + attachment.GetType().Name + "] " +
					EwsHelper.ToReadableName(attachment.Name));
		}

		public void LogItemProperties(ItemDescriptor item)
		{
			_componentLogger.WriteVerbose(string.Format("Item found: {0}", item));
		}

		public void WriteException(ItemDescriptor item, System.Exception exception)
		{
			_componentLogger.WriteInformation("Exception on item: " + item);
			_componentLogger.WriteException(exception);
		}
	}
}

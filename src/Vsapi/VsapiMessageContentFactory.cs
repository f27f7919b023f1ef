/*
 * Base for the VSAPI content factories. CreateContent fills a localized notice with four entity
 * values read by key from the value provider's entities: bases issue date, file name, server name
 * and virus name. Derived factories decide how that text is packaged and which message properties
 * change.
 */
using Enterprise.Common.Localizing;
using Enterprise.Scanning.Antivirus;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.Vsapi
{
	public abstract class VsapiMessageContentFactory
	{
		protected readonly IResourceProvider ResourceProvider;

		private const string VirusName = "VIRUS_NAME";

		private const string FileName = "FILE_NAME";

		private const string AvBasesIssueDate = "AVBASES_ISSUE_DATE";

		private const string ServerName = "SERVER_NAME";

		protected VsapiMessageContentFactory(IResourceProvider resourceProvider)
		{
			ResourceProvider = resourceProvider;
		}

		[NotNull]
		protected string CreateContent([NotNull] Enterprise.Notifications.IEntityValueProvider valueProvider)
		{
			// Argument order, not key order, decides which value fills which placeholder of the
			// resource string.
			Enterprise.Notifications.IEntityDictionary entityDictionary = valueProvider.GetAllEntities();
			// These keys must match the names the entity provider supplies.
			return ResourceProvider.GetString_Service_BusinessRules_AntivirusVsapi_ObjectDeletedContentPlaceHolder(entityDictionary.GetValue(AvBasesIssueDate), entityDictionary.GetValue(FileName), entityDictionary.GetValue(ServerName), entityDictionary.GetValue(VirusName));
		}
	}
}

/*
 * Exposes the antivirus bases issue date as a notification placeholder value, on top of an
 * underlying entity provider.
 */
using System.Collections.Generic;
using Enterprise.Common.Localizing;
using Enterprise.Configuration.Subsets.Updates;
using Enterprise.Notifications;
using Enterprise.Notifications.Providers;

namespace BusinessRules.Antivirus.Notification
{
    public sealed class AntivirusEnvironmentEntityProvider : CommonInformationEntityProviderBase
    {
        private const string DatabasesIssueDate = "AVBASES_ISSUE_DATE";

        /// <summary>
        /// The dictionary is built once in the constructor, so the issue date text is a snapshot
        /// taken at construction and formatted by the parameterless ToString.
        /// </summary>
        public AntivirusEnvironmentEntityProvider(IEntityValueProvider baseProvider,
            IAntivirusUpdateStatusSubset subset, IResourceProvider resourceProvider) : base(baseProvider,
                resourceProvider, new Dictionary<string, string>
                {
                    {DatabasesIssueDate, subset.IssueDate.ToString()}
                })
        {
        }
    }
}

/*
 * Extends the antivirus notification builder so that a passed message can report that its infected
 * attachments were removed. Both hooks are overridden: the object action follows the filter action
 * for Pass as well as DeleteMessage, and in that case the filter-action text becomes the removal
 * text when the scan found infected or suspicious objects and the Infected action is DeleteObject.
 * Because the base class also calls GetFilterActionString for OBJECT_ACTION, the change appears in
 * both placeholders.
 */
using System.Linq;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Configuration.Subsets.Antivirus;
using Enterprise.Notifications.Transformation;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using Resources.Strings;

namespace BusinessRules.Antivirus.Notification
{
    public sealed class NotificationBuilderForAntivirusWithAttachmentRemoving<TMessage, TScanContext, TAntivirusActionSettings>
        : AntivirusNotificationBuilder<TMessage, TScanContext>
        where TMessage : class, IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
        where TAntivirusActionSettings : IAntivirusActionSettings
    {
        /// <summary>
        /// Stored again here because the base class keeps its own copy private.
        /// </summary>
        private readonly IResourceProvider _resourceProvider;
        private readonly AntivirusSettings<TAntivirusActionSettings> _antivirusSettings;

        public NotificationBuilderForAntivirusWithAttachmentRemoving(ITemplateTransformer templateTransformer, IAntivirusMessageEntityValueProviderFactory<TMessage, TScanContext> entityValueProviderFactory, IResourceProvider resourceProvider, AntivirusSettings<TAntivirusActionSettings> antivirusSettings) : base(templateTransformer, entityValueProviderFactory, resourceProvider)
        {
            _resourceProvider = resourceProvider;
            _antivirusSettings = antivirusSettings;
        }

        /// <summary>
        /// For example, FilterAction Pass, one infected object and Infected set to DeleteObject:
        /// both ACTION and OBJECT_ACTION show the removal text. With Infected set to anything else,
        /// the ordinary localized Pass text is used.
        /// </summary>
        protected override string GetFilterActionString(TScanContext context)
        {
            if (IsScannedObjectActionDependOnFilterAction(context) && HasInfectedAttachmentsThatShouldBeRemoved(context))
            {
                return _resourceProvider.GetString_Antivirus_Notification_InfectedAttachmentsRemoved();
            }

            return base.GetFilterActionString(context);
        }

        protected override bool IsScannedObjectActionDependOnFilterAction(TScanContext context)
        {
            return context.FilterAction == FilterAction.Pass || base.IsScannedObjectActionDependOnFilterAction(context);
        }

        /// <summary>
        /// The decision depends only on the Infected action setting, whether the matched objects
        /// are infected or only suspicious.
        /// </summary>
        private bool HasInfectedAttachmentsThatShouldBeRemoved(TScanContext context)
        {
            if (context.ScanResult.GetInfectedOrSuspicious().Any())
            {
                return _antivirusSettings.ActionSettings.Infected == AntivirusAction.DeleteObject;
            }

            return false;
        }
    }
}

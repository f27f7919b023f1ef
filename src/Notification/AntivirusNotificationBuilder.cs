/*
 * Builds antivirus notification emails for a scanned object. The entity values from the factory
 * are combined with four per-object placeholders: filter action, object name, threat name and
 * object action. The two virtual hooks decide when the object's own action is replaced by the
 * message-level filter action, and subclasses override them to change that rule. The subject and
 * body are rendered by the shared base builder.
 */
using System.Collections.Generic;
using Enterprise.Common;
using Enterprise.Common.Localizing;
using Enterprise.Common.Mailing;
using Enterprise.Notifications.Providers;
using Enterprise.Notifications.Transformation;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using Resources.Strings;

namespace BusinessRules.Antivirus.Notification
{
    public class AntivirusNotificationBuilder<TMessage, TScanContext> : NotificationBuilderBase, IAntivirusNotificationBuilder<TMessage, TScanContext>
        where TMessage : class, IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
    {
        private readonly IAntivirusMessageEntityValueProviderFactory<TMessage, TScanContext> _entityValueProviderFactory;
        /// <summary>
        /// Created in the constructor from the same resource provider, so all action text shares
        /// one localization source.
        /// </summary>
        private readonly Scanning.AntivirusFilterActionValueLocalizer _antivirusFilterActionValueLocalizer;
        private readonly IResourceProvider _resourceProvider;

        /// <summary>
        /// This constant's name hides the FilterAction enum inside this class, which is why the
        /// enum is written fully qualified further down.
        /// </summary>
        private const string FilterAction = "ACTION";
        private const string ObjectName = "OBJECT_NAME";
        private const string ThreatName = "OBJECT_THREAT_NAME";
        private const string Action = "OBJECT_ACTION";

        public AntivirusNotificationBuilder(ITemplateTransformer templateTransformer, IAntivirusMessageEntityValueProviderFactory<TMessage, TScanContext> entityValueProviderFactory, IResourceProvider resourceProvider) : base(templateTransformer)
        {
            _entityValueProviderFactory = entityValueProviderFactory;
            _resourceProvider = resourceProvider;
            _antivirusFilterActionValueLocalizer = new Scanning.AntivirusFilterActionValueLocalizer(_resourceProvider);
        }

        /// <summary>
        /// The factory values and the four placeholders are merged into one provider, and the
        /// shared base method renders both templates from it.
        /// </summary>
        public IEmailMessage CreateMessage(TScanContext context, ScannedObjectDescription processedObject, IEnumerable<string> addresses, string subjectTemplate, string bodyTemplate)
        {
            var entityProvider = new EntitiesProviderAggregatorWrapper(_entityValueProviderFactory.CreateValueProvider(context),
                CreateMessageBodyTransformationValueProvider(context, processedObject));
            
            return CreateMessage(entityProvider, addresses, subjectTemplate, bodyTemplate);
        }

        private IDictionary<string, string> CreateMessageBodyTransformationValueProvider(TScanContext context, ScannedObjectDescription scannedObject)
        {
            
            return new Dictionary<string, string>
                       {
                           {FilterAction, GetFilterActionString(context)},
                           {ObjectName, scannedObject.ObjectName},
                           {ThreatName, scannedObject.ThreatName},
                           {Action, GenerateScannedObjectAction(scannedObject.Action, context)}
                       };
        }

        /// <summary>
        /// When the hook is true the object's own action is ignored. For example, FilterAction
        /// DeleteMessage with a Cleaned object yields the localized delete-message text rather than
        /// the cleaned text. The None action also falls back to the filter action, and any value
        /// outside the switch throws InvalidEnumValueException.
        /// </summary>
        private string GenerateScannedObjectAction(ScannedObjectAction action, TScanContext context)
        {
            if (IsScannedObjectActionDependOnFilterAction(context))
            {
                return GetFilterActionString(context);
            }

            switch (action)
            {
                case ScannedObjectAction.None:
                    return GetFilterActionString(context);
                case ScannedObjectAction.Cleaned:
                    return _resourceProvider.GetString_Antivirus_Notification_CleanedObject();
                case ScannedObjectAction.Deleted:
                    return _resourceProvider.GetString_Antivirus_Notification_DeletedObject();
                default:
                    throw new InvalidEnumValueException(action);
            }
        }

        /// <summary>
        /// Virtual, and called both for the ACTION placeholder and by GenerateScannedObjectAction,
        /// so an override changes both values.
        /// </summary>
        protected virtual string GetFilterActionString(TScanContext context)
        {
            return _antivirusFilterActionValueLocalizer.GetLocalizedString(context.FilterAction);
        }

        /// <summary>
        /// In the base class only DeleteMessage makes the object action follow the filter action.
        /// </summary>
        protected virtual bool IsScannedObjectActionDependOnFilterAction(TScanContext context)
        {
            return context.FilterAction == InterceptorContext.FilterAction.DeleteMessage;
        }
    }
}

/*
 * Builds attachment-filtering notification emails for transport messages. The factory's entity
 * values are merged with six placeholders taken from the scan context: the localized action, the
 * list of deleted objects, the triggered rule names, the detected files with their reasons, the
 * backup status and the matched keywords. The list-valued placeholders are joined with
 * Environment.NewLine. The subject and body are rendered by the shared base builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessRules.Antivirus.OnScanActions;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Localizing;
using Enterprise.Common.Mailing;
using Enterprise.Notifications.Providers;
using Enterprise.Notifications.Transformation;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
using Resources.Strings;

namespace BusinessRules.Antivirus.Notification
{
    public sealed class AttachmentFilteringNotificationBuilder : NotificationBuilderBase,
        IAttachmentFilteringNotificationBuilder
    {
        private readonly IAntivirusMessageEntityValueProviderFactory<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext> _entityValueProviderFactory;
        private readonly IResourceProvider _resourceProvider;

        private const string Action = "ACTION";
        private const string BackupStatus = "BACKUP_STATUS";
        private const string DeletedObjectList = "DELETED_OBJECT_LIST";
        private const string RuleNameList = "RULE_NAME_LIST";
        private const string DetectedFileAndFilterList = "DETECTED_FILE_AND_FILTER_LIST";
        private const string DetectedKeywordList = "DETECTED_CONTENT";

        public AttachmentFilteringNotificationBuilder(ITemplateTransformer templateTransformer, IAntivirusMessageEntityValueProviderFactory<IAntivirusTransportMessage, IAntivirusTransportMessageScanContext> entityValueProviderFactory, IResourceProvider resourceProvider) : base(templateTransformer)
        {
            _entityValueProviderFactory = entityValueProviderFactory;
            _resourceProvider = resourceProvider;
        }

        /// <summary>
        /// The entity values and the placeholder values are merged into one provider that serves
        /// both templates.
        /// </summary>
        public IEmailMessage CreateMessage(IAntivirusTransportMessageScanContext context, IEnumerable<string> addresses, string subjectTemplate, string bodyTemplate)
        {
            var entityProvider =
                new EntitiesProviderAggregatorWrapper(_entityValueProviderFactory.CreateValueProvider(context),
                    CreateMessageBodyTransformationValueProvider(context));
            return CreateMessage(entityProvider, addresses, subjectTemplate, bodyTemplate);
        }

        /// <summary>
        /// The detected-file entries are turned into text with ToString, giving lines of the form
        /// "name - reason".
        /// </summary>
        private IDictionary<string, string> CreateMessageBodyTransformationValueProvider(IAntivirusTransportMessageScanContext context)
        {
            return new Dictionary<string, string>
                {
                    {Action, ConvertFilterActionToString(context.AttachmentFilteringAction)},
                    { DeletedObjectList, context.DeletedByFilteringAttachesAndObjects.JoinToString(Environment.NewLine) },
                    {RuleNameList, context.GetTriggeredAttachmentFiltersRuleNames().JoinToString(Environment.NewLine)},
                    {DetectedFileAndFilterList, GetAttachmentFilteringDetailedInfo(context).JoinToString(Environment.NewLine, detectedObjectAndReason => detectedObjectAndReason.ToString())},
                    {BackupStatus, context.WasBackuped ? _resourceProvider.GetString_Antivirus_Notification_MessageBackuped() : _resourceProvider.GetString_Antivirus_Notification_MessageNotBackuped()},
                    {DetectedKeywordList, context.GetJoinedKeywords()}
                };
        }

        /// <summary>
        /// Only Skip, DeleteAttach and DeleteMessage are mapped; any other value throws
        /// InvalidEnumValueException while the message is being built.
        /// </summary>
        private string ConvertFilterActionToString(AttachmentFilteringAction attachmentFilteringAction)
        {
            switch (attachmentFilteringAction)
            {
                case AttachmentFilteringAction.Skip:
                    return _resourceProvider.GetString_Action_Skip();
                case AttachmentFilteringAction.DeleteAttach:
                    return _resourceProvider.GetString_Action_DeleteObject();
                case AttachmentFilteringAction.DeleteMessage:
                    return _resourceProvider.GetString_Action_DeleteMessage();
                default:
                    throw new InvalidEnumValueException(attachmentFilteringAction);
            }
        }

        /// <summary>
        /// Yields lazily and in a fixed order: size, format, mask, macros, password protection.
        /// Each reason string is fetched only when enumeration reaches its group. An object that
        /// matches several checks appears once per reason; for example, a document with macros that
        /// is also password protected produces two lines.
        /// </summary>
        private IEnumerable<DetectedObjectAndReason> GetAttachmentFilteringDetailedInfo(IAntivirusTransportMessageScanContext context)
        {
            var sizeViolationString = _resourceProvider.GetString_AttachmentFilteringNotification_SizeViolation();
            // Size violations come from a list of names held on the context, not from the
            // per-object scan results that the later groups use.
            foreach (var objectName in context.AttachmentsMoreThanUserSpecifiedSize)
            {
                yield return new DetectedObjectAndReason(objectName, sizeViolationString);
            }

            var formatViolationString = _resourceProvider.GetString_AttachmentFilteringNotification_FormatViolation();
            foreach (var objectInfo in context.ScanResult.ObjectProcessingInfos.Where(info => info.ContainsDetectsByFormat()))
            {
                yield return new DetectedObjectAndReason(objectInfo.ObjectName, formatViolationString);
            }

            var maskViolationString = _resourceProvider.GetString_AttachmentFilteringNotification_MaskViolation();
            foreach (var objectInfo in context.ScanResult.ObjectProcessingInfos.Where(info => info.ContainsDetectsByMask()))
            {
                yield return new DetectedObjectAndReason(objectInfo.ObjectName, maskViolationString);
            }

            var macroViolationString = _resourceProvider.GetString_AttachmentFilteringNotification_MacroViolation();
            foreach (var objectInfo in context.ScanResult.ObjectProcessingInfos.Where(info => info.ContainsDetectsAsDocumentWithMacros()))
            {
                yield return new DetectedObjectAndReason(objectInfo.ObjectName, macroViolationString);
            }

            var passwordProtectedViolationString = _resourceProvider.GetString_AttachmentFilteringNotification_PasswordProtectedViolation();
            foreach (var objectInfo in context.ScanResult.ObjectProcessingInfos.Where(info => info.ContainsDetectsAsPasswordProtected()))
            {
                yield return new DetectedObjectAndReason(objectInfo.ObjectName, passwordProtectedViolationString);
            }
        }

        /// <summary>
        /// Pairs an object name with a localized reason, only so that it can be rendered as one
        /// line.
        /// </summary>
        private sealed class DetectedObjectAndReason
        {
            private readonly string _detectedObjectName;
            private readonly string _detectionReason;

            public DetectedObjectAndReason(string detectedObjectName, string detectionReason)
            {
                _detectedObjectName = detectedObjectName;
                _detectionReason = detectionReason;
            }

            public override string ToString()
            {
                return _detectedObjectName + " - " + _detectionReason;
            }
        }
    }
}

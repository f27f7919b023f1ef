/*
 * After a transport scan, picks what attachment filtering does to a message. It stops if the
 * antivirus pass has already set a FilterAction or if filtering is off. Otherwise the configured
 * AttachmentFilteringAction leads to doing nothing, deleting the whole message, or cleaning
 * attachments. Cleaning sorts the detected objects into groups, records which names were removed,
 * may add an info attachment, and appends names to the message's removal list. The backup flag is
 * set afterwards on every path past the first check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Scanning.Antivirus;
using Enterprise.Configuration.FormatRecognizer;
using InterceptorContext;
using BusinessRules.Antivirus.OnScanActions;

namespace BusinessRules.Antivirus.OnScanActions.ContentFiltering
{
    public sealed class AttachmentFilteringTransportBusinessRulesActionChooser
    {
        /// <summary>
        /// Builds the info attachment that lists the attachments and objects removed by filtering.
        /// </summary>
        private readonly AttachmentFilteringDeletedAttachmentsInfoProvider _attachmentFilteringDeletedAttachmentsInfoProvider;

        public AttachmentFilteringTransportBusinessRulesActionChooser(AttachmentFilteringDeletedAttachmentsInfoProvider attachmentFilteringDeletedAttachmentsInfoProvider)
        {
            _attachmentFilteringDeletedAttachmentsInfoProvider = attachmentFilteringDeletedAttachmentsInfoProvider;
        }

        public void OnMessageScanned(IAntivirusTransportMessageScanContext scanContext)
        {
            // Any non-None FilterAction counts as an antivirus delete. In that case even the
            // backup flag is left as it was.
            if (IsAntivirusProcessorGoingToDeleteMessage(scanContext) || !scanContext.IsAttachmentFilteringEnabled)
            {
                return;
            }

            SetMessageAndAttachmentsFilteringActions(scanContext);
            SetMessageMustBeBackupedFlags(scanContext);
        }

        private static bool IsAntivirusProcessorGoingToDeleteMessage(IAntivirusTransportMessageScanContext scanContext)
        {
            return scanContext.FilterAction != FilterAction.None;
        }

        private static void SetMessageMustBeBackupedFlags(IAntivirusTransportMessageScanContext scanContext)
        {
            // The filter backup flag is set only when the antivirus flag is not, so the two flags
            // are never both set here.
            scanContext.MustBeBackupedByAttachmentFilter = !scanContext.MustBeBackupedByAntivirus
                                                           && scanContext.HasTriggeredRuleWithSaveToBackupOption();
        }

        private void SetMessageAndAttachmentsFilteringActions(IAntivirusTransportMessageScanContext scanContext)
        {
            // With no detection, FilterAction stays None, as the earlier check guarantees.
            if (!scanContext.ContainsAttachmentFilteringDetection())
            {
                return;
            }

            if (NeedSkipContentFilteringDetectedObjects(scanContext))
            {
                scanContext.FilterAction = FilterAction.None;
                return;
            }

            if (NeedDeleteContentFilteringDetectedMessages(scanContext))
            {
                scanContext.FilterAction = FilterAction.DeleteWholeMessage;
                return;
            }

            // After Skip and DeleteSuspiciousMessage, CleanAttachment is the only accepted value,
            // and any other value fails this check.
            Guard.CheckTrue(NeedCleanContentFilteringDetectedObjects(scanContext), "NeedCleanContentFilteringDetectedObjects");
            SetAttachmentFilteringCleanActions(GetDetectedByContentFilteringObjectInfos(scanContext), scanContext);
        }

        private static bool NeedSkipContentFilteringDetectedObjects(IAntivirusTransportMessageScanContext scanContext)
        {
            return scanContext.AttachmentFilteringAction == AttachmentFilteringAction.Skip;
        }

        private static bool NeedDeleteContentFilteringDetectedMessages(IAntivirusTransportMessageScanContext scanContext)
        {
            return scanContext.AttachmentFilteringAction == AttachmentFilteringAction.DeleteSuspiciousMessage;
        }

        private static bool NeedCleanContentFilteringDetectedObjects(IAntivirusTransportMessageScanContext scanContext)
        {
            return scanContext.AttachmentFilteringAction == AttachmentFilteringAction.CleanAttachment;
        }

        private static IReadOnlyCollection<ObjectProcessingInfo> GetDetectedByContentFilteringObjectInfos(IAntivirusTransportMessageScanContext scanContext)
        {
            // ToDictionary throws on a duplicate RuleId among the triggered rules.
            var ruleIdToActionMap =
                scanContext.TriggeredRules.ToDictionary(rule => rule.RuleId, rule => rule.FilteringAction);

            // An object is chosen if any of its detects belongs to a CleanAttachment rule. The
            // lookup throws KeyNotFoundException if a detect names a rule missing from
            // TriggeredRules.
            return scanContext.ScanResult.ObjectProcessingInfos
                              .Where(info => info.ContentFilteringPerRuleDetects.Any(detect => ruleIdToActionMap[detect.RuleId] == AttachmentFilteringAction.CleanAttachment))
                              .ToList();
        }

        /// <summary>
        /// TriggeredFormatId is cast to RecognizerFormat. The result is true if any detect's format
        /// is an archive, an MZ executable or a non-MZ executable.
        /// </summary>
        private static bool IsExecutableOrArchive(ObjectProcessingInfo info)
        {
            return info.ContentFilteringPerRuleDetects.Any(detectInfo =>
                {
                    var format = (RecognizerFormat) detectInfo.TriggeredFormatId;
                    return
                        RecognizedFormatsHierarchyProvider.ArchiveFormats.Contains(format) ||
                        RecognizedFormatsHierarchyProvider.MzExecutableFormats.Contains(format) ||
                        RecognizedFormatsHierarchyProvider.NonMzExecutableFormats.Contains(format);
                });
        }

        private void SetAttachmentFilteringCleanActions(IEnumerable<ObjectProcessingInfo> detected, IAntivirusTransportMessageScanContext scanContext)
        {
            var cleanedObjects = new List<ObjectProcessingInfo>();
            var deletedObjects = new List<ObjectProcessingInfo>();
            // First split: detected objects are divided by IsDeleted.
            detected.Split(info => !info.IsDeleted,
                           cleanedObjects.AddRange,
                           deletedObjects.AddRange);

            var deletedAttaches = new List<ObjectProcessingInfo>();
            var deletedObjectsWithoutAttaches = new List<ObjectProcessingInfo>();
            // Deleted objects with a root object name are whole attachments, and the rest are
            // objects nested inside an attachment.
            deletedObjects.Split(info => RenviliaAntivirusEngineObjectNameHelpers.IsRootObjectName(info.ObjectName),
                                 deletedAttaches.AddRange,
                                 deletedObjectsWithoutAttaches.AddRange);

            var deletedObjectsWithAttaches = new List<ObjectProcessingInfo>();
            var deletedObjectsWithoutAttachesByFilter = new List<ObjectProcessingInfo>();
            // Nested deleted objects in an executable or archive format are kept for reporting
            // under their own ObjectName. Other nested ones join the remaining attachments.
            deletedObjectsWithoutAttaches.Split(IsExecutableOrArchive,
                                                deletedObjectsWithAttaches.AddRange,
                                                deletedObjectsWithoutAttachesByFilter.AddRange);

            // The query is deferred, so it is re-enumerated by every IsAttachmentInList call and
            // again at the report step.
            var deletedWholeAttachmentsName = deletedAttaches.Select(attachment => attachment.GetAttachmentName());

            // Gathers the attachments still to be removed: cleaned objects, the other nested
            // objects, and the context's AttachmentsToDelete. Any whose attachment name matches a
            // wholly deleted attachment is dropped, so an inner object of a deleted a.zip is not
            // listed twice.
            var allLeftAttachments = cleanedObjects.Concat(deletedObjectsWithoutAttachesByFilter)
                                                   .Concat(scanContext.AttachmentsToDelete.Select(attachment => new ObjectProcessingInfo(attachment)))
                                                   .Where(attachment => !IsAttachmentInList(attachment, deletedWholeAttachmentsName))
                                                   .ToArray();

            // The report lists wholly deleted attachment names, then nested executable or archive
            // object names, then remaining attachment paths, with exact duplicates removed.
            string[] attachmentInfos = deletedWholeAttachmentsName.Concat(deletedObjectsWithAttaches.Select(info => info.ObjectName))
                                                                  .Concat(allLeftAttachments.Select(attachment => attachment.GetAttachmentPath()))
                                                                  .Distinct().ToArray();

            scanContext.DeletedByFilteringAttachesAndObjects = attachmentInfos;

            // The info attachment is added only if at least one reported name is missing from the
            // antivirus replacement file. An empty list adds nothing.
            if (scanContext.DeletedByFilteringAttachesAndObjects
                           .Any(attachment => !scanContext.AttachmentsListedInAntivirusReplacementFile.Contains(attachment)))
            {
                scanContext.AddAttachment(_attachmentFilteringDeletedAttachmentsInfoProvider.GetAttachmentToAddInfo(scanContext.DeletedByFilteringAttachesAndObjects, scanContext.GetTriggeredAttachmentFiltersRuleNames()));
            }

            // Appends to the existing list instead of replacing it. Wholly deleted attachments are
            // not added here.
            scanContext.Message.AttachmentNamesToRemove = scanContext.Message.AttachmentNamesToRemove
                                                                     .Concat(allLeftAttachments.Select(attachment => attachment.GetAttachmentName()))
                                                                     .ToArray();
        }

        /// <summary>
        /// Matches on GetAttachmentName with default, case-sensitive string equality.
        /// </summary>
        private static bool IsAttachmentInList(ObjectProcessingInfo attachment, IEnumerable<string> attachmentsName)
        {
            return attachmentsName.Contains(attachment.GetAttachmentName());
        }
    }
}

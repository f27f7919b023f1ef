/*
 * After an antivirus scan of a transport message, chooses what happens to the message and its
 * infected attachments, based on the configured action for infected content. When scanning is
 * enabled, it first sets the filter action or the attachments to remove, then the backup flags,
 * and finally adds a replacement file that lists the deleted infected objects. The order matters:
 * SetAttachmentsToAdd reads DeletedInfected, which is filled in during the first step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Collections;
using Enterprise.Configuration.Subsets.Antivirus;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;
namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class AntivirusOnTransportBusinessRuleActionChooser : BusinessRuleActionsChooser<ITransportAntivirusActionSettings2>
    {
        private readonly AntivirusDeletedAttachmentsInfoProvider _avAttachmentsInfoProvider;

        public AntivirusOnTransportBusinessRuleActionChooser(TransportAntivirusSettings           antivirusSettings,
                                                             AntivirusDeletedAttachmentsInfoProvider avAttachmentsInfoProvider)
        : base(antivirusSettings)
        {
            _avAttachmentsInfoProvider = avAttachmentsInfoProvider;
        }

        public void OnMessageScanned(IAntivirusTransportMessageScanContext scanContext)
        {
            if(!scanContext.IsAntivirusScanningEnabled)
            {
                return;
            }

            // Must run before SetAttachmentsToAdd, because it fills DeletedInfected through the
            // callback passed to SetAttachmentsToRemoveWhenVirusDetected.
            SetMessageAndAttachmentsFilteringActions(scanContext);

            SetMessageMustBeBackupedFlags(scanContext);

            SetAttachmentsToAdd(scanContext);
        }

        /// <summary>
        /// Returns false for every scanner result passed in.
        /// </summary>
        protected override bool MustBeDeletedAsPasswordProtected(AntivirusScannerResult scannerResult)
        {
            return false;
        }

        private static void SetAttachmentsToRemoveWhenVirusDetected(IEnumerable<ObjectProcessingInfo> detected,
                                                                    IAntivirusTransportMessageScanContext scanContext,
                                                                    Action<string[]> saveObjectNamesThatWereOrWillBeDeleted)
        {
            // "remained" holds threat objects the engine did not delete, and "notRemained" holds
            // the ones it did delete.
            var remained = new List<ObjectProcessingInfo>();
            var notRemained = new List<ObjectProcessingInfo>();

            detected.Split(info => !info.IsDeleted,
                           remained.AddRange,
                           notRemained.AddRange);

            var deletedAttachments = new List<ObjectProcessingInfo>();
            var deletedMessages = new List<ObjectProcessingInfo>();

            // Root deleted objects (whole attachments) go to deletedAttachments, nested ones to deletedMessages.
            notRemained.Split(info => RenviliaAntivirusEngineObjectNameHelpers.IsRootObjectName(info.ObjectName),
                              deletedAttachments.AddRange,
                              deletedMessages.AddRange);

            // This is a deferred query, so each Contains call below enumerates deletedAttachments
            // again.
            var deletedWholeAttachmentsName = deletedAttachments
                                             .Select(attachment => attachment.GetAttachmentName());

            // These are attachments whose threats the engine left in place; they are removed whole
            // unless the whole attachment was already deleted. For example, a remaining threat
            // inside "a.zip" plus a deleted root "b.exe" gives ["a.zip"].
            var remainedSelectedAttachments = remained
                                             .Select(attachment => attachment.GetAttachmentName())
                                             .Where(attachment => !deletedWholeAttachmentsName.Contains(attachment))
                                             .Distinct()
                                             .ToArray();

            // The reported deleted set is the whole deleted attachments, the paths of deleted
            // nested objects, and the attachments being removed above, with duplicates dropped.
            // Continuing the example, this gives "b.exe" and "a.zip", plus any nested paths.
            var deletedSelectedAttachments = deletedWholeAttachmentsName
                                            .Concat(deletedMessages.Select(attachment => attachment.GetAttachmentPath()))
                                            .Concat(remainedSelectedAttachments)
                                            .Distinct()
                                            .ToArray();

            // Appends to the existing removal list instead of replacing it, so names added earlier
            // are kept.
            scanContext.Message.AttachmentNamesToRemove = scanContext.Message.AttachmentNamesToRemove.Concat(remainedSelectedAttachments).ToArray();
            saveObjectNamesThatWereOrWillBeDeleted(deletedSelectedAttachments);
        }

        private void SetAttachmentsToAdd(IAntivirusTransportMessageScanContext scanContext)
        {
            // In this class, DeletedInfected is assigned only in the Replace branch, so the
            // replacement file is added only after infected objects were cleaned.
            if(scanContext.DeletedInfected.Any())
            {
                scanContext.AddAttachment(_avAttachmentsInfoProvider.GetAttachmentToAddInfo(scanContext.DeletedInfected));
                scanContext.AttachmentsListedInAntivirusReplacementFile = scanContext.DeletedInfected;
            }
        }

        private void SetMessageAndAttachmentsFilteringActions(IAntivirusTransportMessageScanContext scanContext)
        {
            var detected = scanContext.ScanResult
                                      .ObjectProcessingInfos
                                      .Where(info => info.ContainsThreats())
                                      .ToArray();

            // The Delete setting is checked first: if any threat is found, the whole message is
            // deleted and no per-attachment work is done.
            if(NeedRemoveInfectedMessages() && detected.Any())
            {
                scanContext.FilterAction = FilterAction.Delete;

                return;
            }

            if((detected.Any() && NeedCleanInfectedObjects()))
            {
                // Under Replace, a scan result that contains errors turns the action into deleting
                // the whole message instead of cleaning it.
                if(scanContext.ScanResult.ContainsErrors())
                {
                    scanContext.FilterAction = FilterAction.Delete;

                    return;
                }

                SetAttachmentsToRemoveWhenVirusDetected(detected, scanContext,
                                                        objectNamesThatWereOrWillBeDeleted =>
                                                            {
                                                                scanContext.DeletedInfected = objectNamesThatWereOrWillBeDeleted;
                                                            });

                scanContext.Message.HasInfectedAttachmentsThatShouldBeRemoved = true;
            }

            // Reached when there are no threats, when the action for infected content is neither
            // Delete nor Replace, or after the Replace processing; both early returns skip it.
            SetFilterActionForNotInfectedMessage(scanContext);
        }

        private bool NeedCleanInfectedObjects()
        {
            return AntivirusSettings.ActionSettings.Infected == AntivirusAction.Replace;
        }

        private bool NeedRemoveInfectedMessages()
        {
            return AntivirusSettings.ActionSettings.Infected == AntivirusAction.Delete;
        }
    }
}

/*
 * Chooses actions for a mailbox message part after VSAPI scanning, building on
 * BusinessRuleActionsChooser with mailbox settings. OnVsapiMessagePartScanned runs three steps in
 * order: it sets the filter action, then marks the content and attachment for replacement when
 * needed, then sets the backup flag.
 */
using Enterprise.AmPDK.Interfaces;
using Enterprise.Configuration.Subsets.Antivirus;
using Enterprise.Scanning.Antivirus;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class VsapiBusinessRuleActionsChooser : BusinessRuleActionsChooser<Configuration.SecurityForExchange.Antivirus.IMailboxAntivirusActionSettings>
    {
        public VsapiBusinessRuleActionsChooser(MailboxAntivirusSettings antivirusSettings)
            : base(antivirusSettings)
        {
        }

        public void OnVsapiMessagePartScanned(IVsapiMessageScanContext messageScanContext)
        {
            // An infected or suspicious part is deleted only when the Infected action is
            // DeleteMessage. Every other case falls back to the shared password, error and timeout
            // rules, including infected parts with a different action.
            if (messageScanContext.ScanResult.ContainsInfectedOrSuspicious() &&
                AntivirusSettings.ActionSettings.Infected == AntivirusAction.DeleteMessage)
            {
                messageScanContext.FilterAction = FilterAction.DeleteMessage;
            }
            else
            {
                SetFilterActionForNotInfectedMessage<IVsapiMessage>(messageScanContext);
            }

            // Both steps run whichever filter-action branch was taken.
            SetReplaceContentAction(messageScanContext);
            SetMessageMustBeBackupedFlags(messageScanContext);
        }

        /// <summary>
        /// A password-protected part is deleted only when the Protected setting is DeleteMessage;
        /// the base class applies this rule before its error and timeout checks.
        /// </summary>
        protected override bool MustBeDeletedAsPasswordProtected(AntivirusScannerResult scannerResult)
        {
            var action = AntivirusSettings.ActionSettings.Protected;
            return scannerResult.ContainsPasswordProtected() && action == AntivirusRestrictedAction.DeleteMessage;
        }

        private void SetReplaceContentAction(IVsapiMessageScanContext messageScanContext)
        {
            // Any Infected action other than LogOnly leads to replacement, so DeleteMessage both
            // deletes the part and replaces its content.
            var shouldReplaceContentWhenInfected = messageScanContext.ScanResult.ContainsInfectedOrSuspicious() &&
                                                   AntivirusSettings.ActionSettings.Infected !=
                                                   AntivirusAction.LogOnly;

            var shouldReplaceContentWhenProtected = messageScanContext.ScanResult.ContainsPasswordProtected() &&
                                                    AntivirusSettings.ActionSettings.Protected ==
                                                    AntivirusRestrictedAction.DeleteMessage;

            // This only ever sets the flags to true; a part that needs no replacement keeps
            // whatever values it already had.
            if (shouldReplaceContentWhenInfected || shouldReplaceContentWhenProtected)
            {
                messageScanContext.ContentMustBeReplaced = true;

                // remove attachment only
                messageScanContext.Message.RemoveAttachment = true;
            }
        }
    }
}

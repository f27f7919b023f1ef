/*
 * Base class for choosing the filter action and the backup flag after an antivirus scan, used by
 * VsapiBusinessRuleActionsChooser. Subclasses supply the password-protected rule through
 * MustBeDeletedAsPasswordProtected and call the two protected helpers with their scan contexts.
 * The helpers write FilterAction and MustBeBackupedByAntivirus back onto the context.
 */
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.AmPDK.Interfaces;
using InterceptorContext;
using Enterprise.Scanning.Antivirus;

namespace BusinessRules.Antivirus.OnScanActions
{
    public abstract class BusinessRuleActionsChooser<TAntivirusActionSettings> where TAntivirusActionSettings : IAntivirusActionSettings
    {
        protected AntivirusSettings<TAntivirusActionSettings> AntivirusSettings { get; private set; }

        protected abstract bool MustBeDeletedAsPasswordProtected(AntivirusScannerResult scannerResult);

        protected BusinessRuleActionsChooser(AntivirusSettings<TAntivirusActionSettings> antivirusSettings)
        {
            AntivirusSettings = antivirusSettings;
        }

        /// <summary>
        /// Rules are applied in priority order, and the first one that fires wins:
        /// password-protected deletion, then the configured error action, then the timeout action,
        /// otherwise None. Example: a result with both errors and timeouts and ErrorFilterAction
        /// set takes the error action; if ErrorFilterAction is None, it falls through to the
        /// timeout check.
        /// </summary>
        protected void SetFilterActionForNotInfectedMessage<T>(IMessageScanContext<T, AntivirusScannerResult> messageScanContext) where T : class
        {
            var result = messageScanContext.ScanResult;

            if (MustBeDeletedAsPasswordProtected(result))
            {
                messageScanContext.FilterAction = FilterAction.DeleteMessage;
                return;
            }

            if (result.ContainsErrors() &&
                AntivirusSettings.ErrorFilterAction != FilterAction.None)
            {
                messageScanContext.FilterAction = AntivirusSettings.ErrorFilterAction;
                return;
            }

            if (result.ContainsTimedOut() &&
                AntivirusSettings.TimeoutFilterAction != FilterAction.None)
            {
                messageScanContext.FilterAction = AntivirusSettings.TimeoutFilterAction;
                return;
            }

            // None is assigned explicitly, so a value set earlier does not survive when no rule
            // applies.
            messageScanContext.FilterAction = FilterAction.None;
        }

        /// <summary>
        /// Backup is requested only when originals are to be saved and the antivirus modified or
        /// will modify the message, so an unmodified message is never flagged here.
        /// </summary>
        protected void SetMessageMustBeBackupedFlags<TMessage>(IAntivirusMessageScanContext<TMessage> scanContext) where TMessage : class
        {
            scanContext.MustBeBackupedByAntivirus = AntivirusSettings.ActionSettings.SaveOriginalCopyToBackup &&
                                                    scanContext.MessageWasOrWillBeModifiedByAntivirus;
        }
    }
}

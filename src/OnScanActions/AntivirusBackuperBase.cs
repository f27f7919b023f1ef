/*
 * Backs up a scanned message by copying its original content into a new object-store object and
 * passing that object to the inherited BackupMessage together with a metadata callback. The
 * callback sets the engine database creation time and then calls InitializeMetadata so that
 * derived classes can add fields specific to their source. Derived classes also decide, through
 * ShouldBeBackuped, whether a backup happens at all. WasBackuped is set on the scan context only
 * after this whole sequence finishes.
 */
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using BusinessRules.Scanning;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common;
using InterceptorContext;

namespace BusinessRules.Antivirus.OnScanActions
{
    public abstract class AntivirusBackuperBase<TMessage, TScanContext, TAntivirusActionSettings> : Backuper
        where TMessage : class, IMessage
        where TScanContext : IAntivirusMessageScanContext<TMessage>
        where TAntivirusActionSettings : IAntivirusActionSettings
    {
        private readonly AntivirusSettings<TAntivirusActionSettings> _antivirusSettings;

        protected AntivirusBackuperBase(BackuperParameters           parameters,
                                        AntivirusSettings<TAntivirusActionSettings> antivirusSettings)
        : base(parameters)
        {
            _antivirusSettings = antivirusSettings;
        }

        public void OnMessageScanned(TScanContext messageScanContext)
        {
            // When no backup is needed, the method returns before touching the store, so
            // WasBackuped keeps whatever value it already had.
            if(!ShouldBeBackuped(messageScanContext))
            {
                return;
            }

            using(var storeObject = Parameters.ObjectStore.CreateObject())
            {
                messageScanContext.OriginalStoreObject.Stream.SetStreamToProcessingSuitableState();

                messageScanContext.OriginalStoreObject.Stream.CarryAll(storeObject.Stream, 4096);

                BackupMessage(messageScanContext.Message,
                              messageScanContext.OriginalSubject,
                              storeObject,
                              typedMetadata =>
                              {
                                  // When the update status has no issue date, the current UTC time
                                  // from the time provider is stored instead.
                                  typedMetadata.EngineDatabaseCreationTime = _antivirusSettings.UpdateStatus.IssueDate ?? Parameters.CurrentTimeProvider.GetCurrentUtcTime();

                                  InitializeMetadata(messageScanContext,
                                                     typedMetadata);
                              });
            }

            // This is reached only after the using block has disposed the store object, so an
            // exception during the copy or the backup leaves the flag unset.
            messageScanContext.WasBackuped = true;
        }

        protected abstract bool ShouldBeBackuped(TScanContext messageScanContext);

        protected abstract void InitializeMetadata(TScanContext                 messageScanContext,
                                                   QuarantineMetadataPayload typedMetadata);
    }
}

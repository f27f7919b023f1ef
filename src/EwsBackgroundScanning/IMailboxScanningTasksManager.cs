using System;
using System.ServiceModel;

using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;

using ServiceFault = BusinessRules.Antivirus.EwsBackgroundScanning.EwsScanMustBeAbortedError;

namespace BusinessRules.Antivirus.EwsBackgroundScanning {

    /// <summary>
    /// WCF contract for managing background scan tasks. Faults are sent to the client as
    /// EwsScanMustBeAbortedError.
    /// </summary>
    [ServiceContract]

    public interface IMailboxScanningTasksManager {

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Guid AddMailboxScanningTask(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        Guid AddPublicFolderScanningTask(PublicFolderDescriptor publicFolder, MailBoxScanParameters scanParameters);

        /// <summary>
        /// Declares no fault contract, so unlike the other operations it does not send
        /// EwsScanMustBeAbortedError as a typed fault.
        /// </summary>
        [OperationContract]
        void RemoveTask(Guid taskId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        void Cancel(Guid taskId);

        [OperationContract]
        [FaultContract(typeof(ServiceFault))]
        EwsMessagesScanningReport GetTaskReport(Guid taskId);
    }
}

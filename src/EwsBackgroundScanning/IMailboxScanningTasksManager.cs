/*
 * WCF service contract for EWS scan tasks. Adding a mailbox or public folder task returns a Guid,
 * and that Guid is the handle passed to RemoveTask, Cancel and GetTaskReport. Every operation
 * except RemoveTask declares EwsScanMustBeAbortedError as a fault.
 */
using System;
using System.ServiceModel;

using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;

namespace BusinessRules.Antivirus.EwsBackgroundScanning {

    [ServiceContract]

    public interface IMailboxScanningTasksManager {

        [OperationContract]
        [FaultContract(typeof(EwsScanMustBeAbortedError))]
        Guid AddMailboxScanningTask(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters);

        [OperationContract]
        [FaultContract(typeof(EwsScanMustBeAbortedError))]
        Guid AddPublicFolderScanningTask(PublicFolderDescriptor publicFolder, MailBoxScanParameters scanParameters);

        [OperationContract]
        void RemoveTask(Guid taskId);

        [OperationContract]
        [FaultContract(typeof(EwsScanMustBeAbortedError))]
        void Cancel(Guid taskId);

        [OperationContract]
        [FaultContract(typeof(EwsScanMustBeAbortedError))]
        EwsMessagesScanningReport GetTaskReport(Guid taskId);
    }
}

using Enterprise.ObjectStore;
using InterceptorContext.MessageProperties;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.MessageParts
{
    /// <summary>
    /// One scannable part of a message (its body, a file attachment, the body of an attached message): loaded into a
    /// store object, scanned through a VSAPI request, and written back to the item when the scan changed it.
    /// </summary>
    public interface IMessagePart
    {
        /// <summary>The top-level message the part belongs to.</summary>
        ItemDescriptor Message { get; }

        /// <summary>Writes the part's content into the store object; false when the part no longer exists.</summary>
        bool TryLoadContent(IStoreObject storeObject);

        /// <summary>The VSAPI request that scans the store object as this part.</summary>
        AntivirusVsapiProcessorRequest CreateProcessorRequest(IStoreObject storeObject);

        /// <summary>Saves the (cleaned) store object back into the part.</summary>
        void UpdateContent(IStoreObject storeObject, VsapiMessageChangedPropertySet modifiedProperties);
    }
}

/*
 * Base class for the scannable pieces of an EWS message, holding the message and the VSAPI
 * properties provider. Subclasses fill a store object with content, build a processor request
 * keyed by that store object's id, and write modified content back.
 */
using Enterprise.Common.Collections;
using InterceptorContext;
using InterceptorContext.MessageProperties;
using Enterprise.ObjectStore;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.MessageParts
{
    public abstract class MessagePart : IMessagePart
    {
        #region Public properties

        public ItemDescriptor Message { get; private set; }

        #endregion

        #region Public methods

        public abstract AntivirusVsapiProcessorRequest CreateProcessorRequest(IStoreObject storeObject);

        /// <summary>
        /// Returning false means no content was loaded. FileAttachmentPart returns false when the
        /// attachment no longer exists; RootMessageBodyPart never does.
        /// </summary>
        public abstract bool TryLoadContent(IStoreObject storeObject);

        /// <summary>
        /// Called when modified storeObject should be saved back to corresponding Exchange store
        /// </summary>
        public abstract void UpdateContent(IStoreObject storeObject, VsapiMessageChangedPropertySet modifiedProperties);

        #endregion

        protected MessagePart(VsapiPropertiesProvider vsapiPropertiesProvider, ItemDescriptor message)
        {
            VsapiPropertiesProvider = vsapiPropertiesProvider;
            Message = message;
        }

        protected VsapiPropertiesProvider VsapiPropertiesProvider { get; private set; }

        protected static AntivirusVsapiProcessorRequest CreateRequest(IStoreObject storeObject, MessageProperties properties)
        {
            // The request is tied to the scanned data only through storeObject.Id.
            return new AntivirusVsapiProcessorRequest(storeObject.Id, properties);
        }
    }
}

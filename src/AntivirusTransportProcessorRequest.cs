using System;
using InterceptorContext.Containers;
using InterceptorContext.MessageProperties;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// What the transport agent hands in for one message: the id of its content in the object
    /// store and its property set.
    /// </summary>
    public sealed class AntivirusTransportProcessorRequest
    {
        /// <summary>
        /// The request keeps the property set of <paramref name="properties"/>, so what processing
        /// changes can be read back from them as well.
        /// </summary>
        public AntivirusTransportProcessorRequest(Guid contentId, AntivirusTransportMessageProperties properties)
        {
            ContentId = contentId;
            PropertySet = properties.PropertySet;
        }

        public Guid ContentId { get; }

        public PropertySet PropertySet { get; }
    }
}

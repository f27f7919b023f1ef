using System;
using InterceptorContext.Containers;
using InterceptorContext.MessageProperties;

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// What VSAPI (or the EWS scanner) hands in for one message part: the id of its content in the
    /// object store and its property set.
    /// </summary>
    public sealed class AntivirusVsapiProcessorRequest
    {
        /// <summary>
        /// The request keeps the property set of <paramref name="properties"/>, so what processing
        /// changes can be read back from them as well.
        /// </summary>
        public AntivirusVsapiProcessorRequest(Guid contentId, MessageProperties properties)
        {
            ContentId = contentId;
            PropertySet = properties.PropertySet;
        }

        public Guid ContentId { get; }

        public PropertySet PropertySet { get; }
    }
}

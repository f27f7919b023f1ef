// Stand-in for the type InterceptorContext.ITransportMessage of an outside library (moved here from Enterprise.Common.Mailing: it must extend IMessage).
namespace InterceptorContext
{
    /// <summary>A message seen by the Exchange transport: also carries the From of the MIME header.</summary>
    public interface ITransportMessage : IMessage
    {
        /// <summary>The address in the MIME "From" header (the envelope sender is <c>From</c>).</summary>
        string MimeHeaderFrom { get; }
    }
}

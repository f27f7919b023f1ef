using System.Net;
using Enterprise.Common.Localizing;
using Enterprise.Notifications;
using InterceptorContext;

namespace BusinessRules.Antivirus.Vsapi
{
	/// <summary>
	/// Replaces an infected body with a notice and keeps HTML or plain text; any other MIME type
	/// becomes plain text.
	/// </summary>
	public sealed class VsapiBodyContentFactory : VsapiMessageContentFactory, IVsapiMessageContentFactory
	{
		public VsapiBodyContentFactory(IResourceProvider resourceProvider)
			: base(resourceProvider)
		{
		}

		public string CreateNewContent(IVsapiMessage message, IEntityValueProvider valueProvider)
		{
			string content = CreateContent(valueProvider);
			if (GetNewMimeType(message) == "text/plain")
			{
				return content;
			}
			// PRE keeps the line breaks of the plain-text notice inside the HTML; the notice's names come
			// from the sender, so they are encoded as text.
			return "<HTML><BODY><PRE>" + WebUtility.HtmlEncode(content) + "</PRE></BODY></HTML>";
		}

		public void UpdateMessageProperties(IVsapiMessage message)
		{
			message.MimeType = GetNewMimeType(message);
		}

		private static string GetNewMimeType(IVsapiMessage message)
		{
			if (message.MimeType != "text/html" && message.MimeType != "text/plain")
			{
				return "text/plain";
			}
			return message.MimeType;
		}
	}
}

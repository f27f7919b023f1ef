/*
 * Builds the replacement for a deleted VSAPI attachment. The notice text comes from the shared
 * base factory. UpdateMessageProperties gives the attachment the configured MIME type and a
 * localized placeholder name derived from its old file name. That placeholder becomes both the
 * file name and the display name.
 */
using Enterprise.Common;
using Enterprise.Common.Aop;
using Enterprise.Common.Localizing;
using Enterprise.Notifications;
using InterceptorContext;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.Vsapi
{
	public sealed class VsapiAttachmentContentFactory : VsapiMessageContentFactory, IVsapiMessageContentFactory
	{
		private readonly string _attachmentMimeType;

		public VsapiAttachmentContentFactory([NotEmpty] string attachmentMimeType, IResourceProvider resourceProvider)
			: base(resourceProvider)
		{
			_attachmentMimeType = attachmentMimeType;
		}

		public string CreateNewContent(IVsapiMessage message, IEntityValueProvider valueProvider)
		{
			return CreateContent(valueProvider);
		}

		public void UpdateMessageProperties(IVsapiMessage message)
		{
			message.MimeType = _attachmentMimeType;
			// The placeholder is built from the current FileName before it is overwritten. A
			// second call would wrap the placeholder name again.
			string placeholderName = ResourceProvider.GetString_Service_BusinessRules_AntivirusVsapi_ObjectDeletedNamePlaceHolder(message.FileName);
			message.FileName = placeholderName;
			message.DisplayName = placeholderName;
		}
	}
}

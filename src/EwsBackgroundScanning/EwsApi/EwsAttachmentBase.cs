/*
 * Wraps an EWS Attachment behind IEwsAttachment, passing Id and Name straight through to it and
 * substituting a default where the server supplies no content type.
 */
using Microsoft.Exchange.WebServices.Data;
using Enterprise.Common;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
	public abstract class EwsAttachmentBase : IEwsAttachment
	{
		protected EwsAttachmentBase(Attachment attachment)
		{
			_attachment = attachment;
		}

		#region IEwsAttachment members
		public string Id => _attachment.Id;

	    public string Name
		{
			get
			{
				return _attachment.Name.GetEmptyIfNull();
			}
			set
			{
				_attachment.Name = value;
			}
		}

	    /// <summary>
	    /// When EWS reports no content type, callers see "text/plain" instead of null.
	    /// </summary>
	    public string ContentType => _attachment.ContentType ?? "text/plain";

	    #endregion

		#region Fields

		private readonly Attachment _attachment;

		#endregion
	}
}

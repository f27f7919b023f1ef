// Stand-in for the namespace InterceptorContext.MessageProperties of the interceptors' shared library (typed message properties over a property set, and the changes a scan hands back).
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Emailing;
using InterceptorContext.Containers;

namespace InterceptorContext.MessageProperties
{
    /// <summary>Format of a body part of a transport message.</summary>
    public enum BodyPartType
    {
        PlainText,
        Rtf,
        Html
    }

    /// <summary>One body part of a transport message, stored as its own object in the object store.</summary>
    public sealed class BodyPart
    {
        public BodyPart(Guid objectStoredMailBodyId, BodyPartType bodyPartType)
        {
            ObjectStoredMailBodyId = objectStoredMailBodyId;
            BodyPartType = bodyPartType;
        }

        public Guid ObjectStoredMailBodyId { get; }

        public BodyPartType BodyPartType { get; }
    }

    /// <summary>Name and size of one attachment of a transport message.</summary>
    public sealed class AttachmentInfo
    {
        public AttachmentInfo(string fileName, long fileSizeInBytes)
        {
            FileName = fileName;
            FileSizeInBytes = fileSizeInBytes;
        }

        public string FileName { get; }

        public long FileSizeInBytes { get; }
    }

    /// <summary>
    /// The properties every message has, read from and written to a <see cref="Containers.PropertySet"/>
    /// under the property names. Unset texts read as empty, unset lists as empty arrays.
    /// </summary>
    public abstract class MessagePropertiesBase : IMessage
    {
        protected MessagePropertiesBase(PropertySet propertySet)
        {
            PropertySet = propertySet ?? throw new ArgumentNullException(nameof(propertySet));
        }

        /// <summary>The property set this object reads and writes.</summary>
        public PropertySet PropertySet { get; }

        public string Subject { get => GetText(); set => Set(value); }

        public string From { get => GetText(); set => Set(value); }

        public string To { get => GetText(); set => Set(value); }

        public string SentRepresentingEmailAddress { get => GetText(); set => Set(value); }

        public string AllRecipientEmailAddresses { get => GetText(); set => Set(value); }

        public string MessageId { get => GetText(); set => Set(value); }

        public DateTime SubmitTime { get => Get<DateTime>(); set => Set(value); }

        public long Size { get => Get<long>(); set => Set(value); }

        public MessageHeader[] OriginalHeaders { get => GetArray<MessageHeader>(); set => Set(value); }

        /// <summary>The headers added while the message was processed; the host writes them to the message.</summary>
        public MessageHeader[] NewHeaders { get => GetArray<MessageHeader>(); set => Set(value); }

        public bool UpdateContent { get => Get<bool>(); set => Set(value); }

        public string[] GetAllRecipientEmailAddresses()
        {
            return EmailHelper.SplitRecipients(AllRecipientEmailAddresses);
        }

        /// <summary>Appends the headers to <see cref="NewHeaders"/>; a header added twice is written twice.</summary>
        public void AddHeaders(params MessageHeader[] headers)
        {
            NewHeaders = NewHeaders.Concat(headers ?? new MessageHeader[0]).ToArray();
        }

        public override string ToString()
        {
            return "Message '" + Subject + "' from " + From + " to " + To;
        }

        protected T Get<T>([CallerMemberName] string name = null)
        {
            return PropertySet.Get<T>(name);
        }

        protected string GetText([CallerMemberName] string name = null)
        {
            return PropertySet.Get<string>(name) ?? string.Empty;
        }

        protected T[] GetArray<T>([CallerMemberName] string name = null)
        {
            return PropertySet.Get<T[]>(name) ?? new T[0];
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            PropertySet.Set(name, value);
        }
    }

    /// <summary>The properties of one mailbox item part handed in by VSAPI or by the EWS scanner.</summary>
    public sealed class MessageProperties : MessagePropertiesBase, IVsapiMessage
    {
        public MessageProperties()
            : this(new PropertySet())
        {
        }

        public MessageProperties(PropertySet propertySet)
            : base(propertySet)
        {
        }

        public string Cc { get => GetText(); set => Set(value); }

        public string SentRepresentingName { get => GetText(); set => Set(value); }

        public string ReceivedByEmailAddress { get => GetText(); set => Set(value); }

        public string ServerName { get => GetText(); set => Set(value); }

        public string MailboxName { get => GetText(); set => Set(value); }

        public string DatabaseName { get => GetText(); set => Set(value); }

        public string FolderName { get => GetText(); set => Set(value); }

        public string Path { get => GetText(); set => Set(value); }

        public string UrlName { get => GetText(); set => Set(value); }

        public string FileName { get => GetText(); set => Set(value); }

        public string DisplayName { get => GetText(); set => Set(value); }

        public string MimeType { get => GetText(); set => Set(value); }

        public int Codepage { get => Get<int>(); set => Set(value); }

        public DateTime DeliveryTime { get => Get<DateTime>(); set => Set(value); }

        public MessagePartType PartType { get => Get<MessagePartType>(); set => Set(value); }

        public InterceptorType InterceptorType { get => Get<InterceptorType>(); set => Set(value); }

        public MessageType MessageType { get => Get<MessageType>(); set => Set(value); }

        public ScanType ScanType { get => Get<ScanType>(); set => Set(value); }

        public string[] DeletedAttachments { get => GetArray<string>(); set => Set(value); }

        public bool RemoveAttachment { get => Get<bool>(); set => Set(value); }
    }

    /// <summary>The properties of one message handed in by the anti-virus transport agent.</summary>
    public sealed class AntivirusTransportMessageProperties : MessagePropertiesBase, IAntivirusTransportMessage
    {
        public AntivirusTransportMessageProperties()
            : this(new PropertySet())
        {
        }

        public AntivirusTransportMessageProperties(PropertySet propertySet)
            : base(propertySet)
        {
        }

        public string MimeHeaderFrom { get => GetText(); set => Set(value); }

        public BodyPart[] ObjectStoredMailBodies { get => GetArray<BodyPart>(); set => Set(value); }

        public AttachmentInfo[] Attachments { get => GetArray<AttachmentInfo>(); set => Set(value); }

        public string[] AttachmentNamesToRemove { get => GetArray<string>(); set => Set(value); }

        public AttachmentToAddInfo[] AttachmentsToAdd { get => GetArray<AttachmentToAddInfo>(); set => Set(value); }

        public bool HasInfectedAttachmentsThatShouldBeRemoved { get => Get<bool>(); set => Set(value); }

        public uint AntivirusStamp { get => Get<uint>(); set => Set(value); }
    }

    /// <summary>
    /// What the transport host must apply to the message after processing: the values of the
    /// properties processing may change, taken when this object is made.
    /// </summary>
    public sealed class AntivirusTransportMessageChangedPropertySet
    {
        public AntivirusTransportMessageChangedPropertySet(AntivirusTransportMessageProperties properties)
        {
            Subject = properties.Subject;
            NewHeaders = properties.NewHeaders.ToArray();
            AttachmentNamesToRemove = properties.AttachmentNamesToRemove.ToArray();
            AttachmentsToAdd = properties.AttachmentsToAdd.ToArray();
            UpdateContent = properties.UpdateContent;
            HasInfectedAttachmentsThatShouldBeRemoved = properties.HasInfectedAttachmentsThatShouldBeRemoved;
            AntivirusStamp = properties.AntivirusStamp;
        }

        public string Subject { get; }

        public MessageHeader[] NewHeaders { get; }

        public string[] AttachmentNamesToRemove { get; }

        public AttachmentToAddInfo[] AttachmentsToAdd { get; }

        /// <summary>True when the cleaned content in the object store replaces the message content.</summary>
        public bool UpdateContent { get; }

        public bool HasInfectedAttachmentsThatShouldBeRemoved { get; }

        public uint AntivirusStamp { get; }
    }

    /// <summary>
    /// What the VSAPI host must apply to the part after processing: the values of the properties
    /// processing may change, taken when this object is made.
    /// </summary>
    public sealed class VsapiMessageChangedPropertySet
    {
        public VsapiMessageChangedPropertySet(MessageProperties properties)
        {
            Subject = properties.Subject;
            NewHeaders = properties.NewHeaders.ToArray();
            FileName = properties.FileName;
            DisplayName = properties.DisplayName;
            MimeType = properties.MimeType;
            UpdateContent = properties.UpdateContent;
            RemoveAttachment = properties.RemoveAttachment;
            DeletedAttachments = properties.DeletedAttachments.ToArray();
        }

        public string Subject { get; }

        public MessageHeader[] NewHeaders { get; }

        public string FileName { get; }

        public string DisplayName { get; }

        public string MimeType { get; }

        /// <summary>True when the content in the object store replaces the part's content.</summary>
        public bool UpdateContent { get; }

        /// <summary>True when the part (an attachment) must be removed.</summary>
        public bool RemoveAttachment { get; }

        public string[] DeletedAttachments { get; }
    }
}

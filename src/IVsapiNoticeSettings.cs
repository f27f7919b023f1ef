namespace BusinessRules.Antivirus
{
    /// <summary>
    /// The notices that replace a deleted message part on mailbox scanning (section "IVsapiNoticeSettings"):
    /// {0} the anti-virus bases date, {1} the file name, {2} the server, {3} the threat names.
    /// </summary>
    public interface IVsapiNoticeSettings
    {
        /// <summary>The notice that replaces an infected message body.</summary>
        string BodyNoticeTemplate { get; set; }

        /// <summary>The notice that replaces an infected attachment.</summary>
        string AttachmentNoticeTemplate { get; set; }

        /// <summary>The MIME type of the notice that replaces an attachment.</summary>
        string AttachmentNoticeMimeType { get; set; }
    }
}

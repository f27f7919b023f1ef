/*
 * Declares an EWS item: editable body and subject, attachments, sent, received and created times,
 * item class and internet headers, plus Update and Delete.
 */
using System;
using System.Collections.Generic;

using Common.Emailing;

using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi {

    public interface IEwsItem {

        MessageBody Body { get; set; }

        string Subject { get; set; }

        IEwsAttachmentCollection Attachments { get; }

        DateTime DateTimeSent { get; }

        DateTime DateTimeReceived { get; }

        DateTime DateTimeCreated { get; }

        string ItemClass { get; }

        IEnumerable<MessageHeader> InternetMessageHeaders { get; }

        void Update();

        void Delete();
    }
}

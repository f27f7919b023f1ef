/*
 * Adapts a bound EWS item to the program's item interface. Reads expose the loaded properties,
 * headers are copied into the program's own header type, and saving and deleting go to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Emailing;
using Enterprise.Common;
using Microsoft.Exchange.WebServices.Data;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi
{
    public class EwsItem : IEwsItem
    {
        private readonly Item _item;

        public EwsItem(Item item)
        {
            _item = item;
        }

        public MessageBody Body
        {
            get { return _item.Body; }
            set { _item.Body = value; }
        }

        public string Subject
        {
            get { return _item.Subject.GetEmptyIfNull(); }
            set { _item.Subject = value; }
        }

        public IEwsAttachmentCollection Attachments
        {
            // A new collection wrapper is built on each read, but every one of them shares the
            // item's single attachment collection, so changes made through any wrapper belong to
            // this item.
            get { return new EwsAttachmentCollection(_item.Attachments); }
        }

        public DateTime DateTimeSent
        {
            get { return _item.DateTimeSent; }
        }

        public DateTime DateTimeReceived
        {
            get { return _item.DateTimeReceived; }
        }

        public DateTime DateTimeCreated
        {
            get { return _item.DateTimeCreated; }
        }

        public string ItemClass { get { return _item.ItemClass; } }

        public IEnumerable<MessageHeader> InternetMessageHeaders
        {
            // Headers are converted lazily on each enumeration. The raw header collection is first
            // passed through the validation helper.
            get { return EwsApiValidationHelper.GetEmptyIfNull(_item.InternetMessageHeaders)
                    .Select(header => new MessageHeader(header.Name, header.Value)); }            
        }

        public void Update()
        {
            // AlwaysOverwrite makes local changes replace the server's copy, even if that copy
            // changed after binding.
            _item.Update(ConflictResolutionMode.AlwaysOverwrite);
        }

        public void Delete()
        {
            // HardDelete removes the item permanently instead of moving it to Deleted Items.
            _item.Delete(DeleteMode.HardDelete);
        }
    }
}

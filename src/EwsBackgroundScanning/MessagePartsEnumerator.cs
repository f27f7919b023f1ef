/*
 * Collects the scannable parts of one EWS item identified by ItemId. These are file attachments,
 * the bodies of attached items and, when body scanning is on, the item's own body. GetMessageParts
 * fetches the item and walks its attachments depth-first, descending into each attached item
 * before adding that item's body, and adds the root body last. Each attachment goes through
 * DoSafely, so a failing attachment is logged while its siblings are still processed.
 * AddAttachment fetches the item again and adds a file attachment to it.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using BusinessRules.Antivirus.EwsBackgroundScanning.MessageParts;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Logging;
using InterceptorContext;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  public sealed class MessagePartsEnumerator
  {
    public MessagePartsEnumerator(IComponentLogger componentLogger, VsapiPropertiesProvider vsapiPropertiesProvider, bool bodyScanEnabled, ItemId itemId, string parentFolderName)
    {
      _componentLogger = componentLogger;
      _logger = new MessagePartsEnumeratorLogger(componentLogger);
      _vsapiPropertiesProvider = vsapiPropertiesProvider;
      _bodyScanEnabled = bodyScanEnabled;
      ItemId = itemId;
      _parentFolderName = parentFolderName;
      _messageParts = new List<IMessagePart>();
    }

    public ItemId ItemId { get; }

    /// <summary>
    /// The returned list is the instance field itself, so the next call clears it. Example with
    /// body scanning on: a message with one file and an attached email that holds another file
    /// yields the outer file, the inner file, the attached email's body and then the root body.
    /// </summary>
    public IEnumerable<IMessagePart> GetMessageParts(IEwsExchangeService exchangeService)
    {
      _messageParts.Clear();
      var itemToProcess = exchangeService.GetEwsItem(ItemId);
      var rootItem = new ItemDescriptor(itemToProcess, _parentFolderName, _componentLogger);

      _logger.LogItemProperties(rootItem);

      ProcessAttachments(rootItem.Item, rootItem);

      if (_bodyScanEnabled)
      {
        ProcessMessageBody(rootItem);
      }

      return _messageParts;
    }

    public void AddAttachment(AttachmentToAddInfo attachment, IEwsExchangeService exchangeService)
    {
      var ewsItem = exchangeService.GetEwsItem(ItemId);
      ewsItem.Attachments.AddFileAttachment(attachment.Name, attachment.Contents.ConvertToStream(null));
      ewsItem.Update();
    }

    private void ProcessAttachments(IEwsItem currentItem, ItemDescriptor rootItem)
    {
      currentItem.Attachments.FileAttachments.ForEach(attachment => DoSafely(ProcessFileAttachment, currentItem, rootItem, attachment));
      currentItem.Attachments.ItemAttachments.ForEach(attachment => DoSafely(ProcessItemAttachment, currentItem, rootItem, attachment));
    }

    /// <summary>
    /// Recurses with the same root descriptor, so parts at any depth are attributed to the
    /// top-level message. The outer item's attachment collection is passed as owner of the body
    /// part.
    /// </summary>
    private void ProcessItemAttachment(IEwsItem currentItem, ItemDescriptor rootItem, IEwsItemAttachment attachment)
    {
      _logger.LogAttachment(attachment);
      ProcessAttachments(attachment.Item, rootItem);
      ProcessItemAttachmentBody(attachment, rootItem, currentItem.Attachments);
    }

    private void ProcessFileAttachment(IEwsItem currentItem, ItemDescriptor rootItem, IEwsFileAttachment attachment)
    {
      _logger.LogAttachment(attachment);
      _messageParts.Add(new FileAttachmentPart(_vsapiPropertiesProvider, rootItem, attachment, currentItem.Attachments));
    }

    private void ProcessMessageBody(ItemDescriptor rootItem)
    {
      if (IsBodyExists(rootItem.Item.Body))
      {
        _messageParts.Add(new RootMessageBodyPart(_vsapiPropertiesProvider, rootItem, rootItem.Item.Body));
      }
    }

    /// <summary>
    /// Re-checks the body flag because item-attachment bodies are reached from attachment
    /// processing, which runs whatever the setting is.
    /// </summary>
    private void ProcessItemAttachmentBody(IEwsItemAttachment attachment, ItemDescriptor rootItem, IEwsAttachmentCollection owner)
    {
      if (IsBodyExists(attachment.Item.Body) && _bodyScanEnabled)
      {
        _messageParts.Add(new ItemAttachmentBodyPart(_vsapiPropertiesProvider, rootItem, attachment, owner));
      }
    }

    /// <summary>
    /// Null or empty text counts as no body.
    /// </summary>
    private static bool IsBodyExists(MessageBody body)
    {
      return !string.IsNullOrEmpty(body.Text);
    }

    private void DoSafely<TItem, TAttachment>(Action<TItem, ItemDescriptor, TAttachment> processAttachmentAction, TItem currentItem, ItemDescriptor rootItem, TAttachment attachment)
    {
      ExceptionHandling.CriticalExceptionSafeHandle(
                () => processAttachmentAction(currentItem, rootItem, attachment),
                exception => _logger.WriteException(rootItem, exception));
    }

    private readonly MessagePartsEnumeratorLogger _logger;
    private readonly VsapiPropertiesProvider _vsapiPropertiesProvider;
    private readonly string _parentFolderName;
    private readonly List<IMessagePart> _messageParts;
    private readonly bool _bodyScanEnabled;
    private readonly IComponentLogger _componentLogger;
  }
}

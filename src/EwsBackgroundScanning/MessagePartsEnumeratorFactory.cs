/*
 * Creates one MessagePartsEnumerator per item and passes it the shared provider, logger and
 * body-scan flag together with the item id and folder name. Each enumerator gets its own parts
 * list, so enumerators made here never share collected parts.
 */
#region Usings

using Enterprise.Common.Logging;

#endregion

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  public sealed class MessagePartsEnumeratorFactory
  {
    public MessagePartsEnumeratorFactory(VsapiPropertiesProvider vsapiPropertiesProvider, IComponentLogger componentLogger, bool bodyScanEnabled)
    {
      _vsapiPropertiesProvider = vsapiPropertiesProvider;
      _componentLogger = componentLogger;
      _bodyScanEnabled = bodyScanEnabled;
    }

    public MessagePartsEnumerator Create(Microsoft.Exchange.WebServices.Data.ItemId itemId, string parentFolderName)
    {
      return new MessagePartsEnumerator(_componentLogger, _vsapiPropertiesProvider, _bodyScanEnabled, itemId, parentFolderName);
    }

    private readonly IComponentLogger _componentLogger;
    private readonly VsapiPropertiesProvider _vsapiPropertiesProvider;
    private readonly bool _bodyScanEnabled;
  }
}

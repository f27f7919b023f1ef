/*
 * Wraps an EWS item together with its parent folder name and reads its sent and received dates.
 * When the item lacks the requested property, it falls back to the creation date and writes a
 * verbose log line.
 */
using Enterprise.Common;
using Enterprise.Common.Logging;
using System;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  public sealed class ItemDescriptor
  {
    public ItemDescriptor(EwsApi.IEwsItem item, string parentFolderName, IComponentLogger componentLogger)
    {
      Item = item;
      ParentFolderName = parentFolderName;
      _componentLogger = componentLogger;
    }

    public EwsApi.IEwsItem Item { get; private set; }

    public string ParentFolderName { get; private set; }

    public DateTime GetDateTimeSent()
    {
      return SafeGetDate(() => Item.DateTimeSent, "DateTimeSent");
    }

    public DateTime GetDateTimeReceived()
    {
      return SafeGetDate(() => Item.DateTimeReceived, "DateTimeReceived");
    }

    public override string ToString()
    {
      return string.Format("[{0}] [{1}\\{2}]", Item.GetType().Name, ParentFolderName, EwsHelper.ToReadableName(Item.Subject));
    }

    /// <summary>
    /// Only ServiceObjectPropertyException is caught, and any other exception from the getter
    /// propagates. For example, an item without DateTimeSent yields its DateTimeCreated.
    /// </summary>
    private DateTime SafeGetDate(Func<DateTime> getValue, string propertyName)
    {
      try
      {
        return getValue();
      }
      catch (Microsoft.Exchange.WebServices.Data.ServiceObjectPropertyException)
      {
        _componentLogger.WriteVerbose(string.Format("Property {0} not defined for {1} ", propertyName, this));
        return Item.DateTimeCreated;
      }
    }

    private readonly IComponentLogger _componentLogger;
  }
}

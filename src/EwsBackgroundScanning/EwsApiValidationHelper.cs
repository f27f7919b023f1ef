/*
 * Extension methods that replace null EWS values with empty ones, so callers can read recipients,
 * senders and headers without null checks.
 */
using Enterprise.Common;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.Linq;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  internal static class EwsApiValidationHelper
  {
    /// <summary>
    /// Every null address gets this one shared instance, so a caller that changes it changes it for
    /// every later null.
    /// </summary>
    private static readonly EmailAddress EmptyEmailAddress = new EmailAddress(string.Empty, string.Empty);

    public static EmailAddress[] GetEmptyIfNull([NullIsOk]this IEnumerable<EmailAddress> collection)
    {
      // ToArray copies even non-null input into a new array.
      return (collection ?? Enumerable.Empty<EmailAddress>()).ToArray();
    }

    public static EmailAddress GetEmptyIfNull([NullIsOk]this EmailAddress emailAddress)
    {
      return emailAddress ?? EmptyEmailAddress;
    }

    public static IEnumerable<InternetMessageHeader> GetEmptyIfNull([NullIsOk]this InternetMessageHeaderCollection collection)
    {
      return collection ?? Enumerable.Empty<InternetMessageHeader>();
    }
  }
}

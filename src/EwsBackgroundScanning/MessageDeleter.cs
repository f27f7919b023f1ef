/*
 * Deletes a scanned item only when it is an email message whose item class is not exactly
 * IPM.Activity. The result tells whether the deletion was attempted.
 */
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
  internal static class MessageDeleter
  {
    private const string MapiJournalEntryClassName = "IPM.Activity";

    public static bool TryDeleteMessage(ItemDescriptor message)
    {
      if (!CanDeleteMessage(message))
      {
        return false;
      }
      
      message.Item.Delete();
      return true;
    }

    private static bool CanDeleteMessage(ItemDescriptor message)
    {
      return message.Item is IEwsEmailMessage && !IsJournalEntry(message);
    }

    private static bool IsJournalEntry(ItemDescriptor message)
    {
      // Exact, case-insensitive match: "ipm.activity" blocks deletion, while "IPM.Activity.Custom"
      // does not.
      return string.Compare(message.Item.ItemClass, MapiJournalEntryClassName, System.StringComparison.OrdinalIgnoreCase) == 0;
    }
  }
}

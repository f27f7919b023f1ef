/*
 * Turns antivirus action settings into text labels for advanced protection logging.
 * DescribeInfectedAction packs the action chosen for infected objects into a name/value
 * SettingValue. Its value comes from the ToString overloads, which map the full and the restricted
 * action enums onto one shared set of label constants.
 */
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.AttachmentFiltering;
using BusinessRules.Antivirus.Notification;
using Enterprise.Common.Collections;
using Enterprise.Common.Helpers;
using Enterprise.Configuration.Subsets;
using Enterprise.Configuration.Subsets.Antivirus;
using Enterprise.Logging.AdvancedProtection;

namespace BusinessRules.Antivirus.OnProcessedActions
{
    public static class AdvancedProtectionLoggingServices
    {
        /// <summary>
        /// These three labels serve both enum overloads, so an action with the same meaning gets
        /// the same text in either enum.
        /// </summary>
        private const string Delete = "Удалять";
        private const string Cure = "Лечить";
        private const string Skip = "Пропускать";

        /// <summary>
        /// Only settings.Infected is read, so any other action in the settings never shows up in
        /// this description.
        /// </summary>
        public static SettingValue DescribeInfectedAction(IAntivirusActionSettings settings)
        {
            return new SettingValue
                   {
                       Name = "Зараженные",
                       Value = ToString(settings.Infected)
                   };
        }

        public static string ToString(AntivirusAction action)
        {
            // A fresh mapper is built on every call, and each of the three AntivirusAction values
            // gets its own label.
            return new OneToOneMapper<AntivirusAction, string>()
                                         .DefineMapping(AntivirusAction.Delete, Delete)
                                         .DefineMapping(AntivirusAction.Cure, Cure)
                                         .DefineMapping(AntivirusAction.Skip, Skip)
                                         .Map(action);
        }

        /// <summary>
        /// The restricted enum is mapped only for Delete and Skip, and it has no Cure label.
        /// </summary>
        public static string ToString(AntivirusRestrictedAction action)
        {
            return new OneToOneMapper<AntivirusRestrictedAction, string>()
                                         .DefineMapping(AntivirusRestrictedAction.Delete, Delete)
                                         .DefineMapping(AntivirusRestrictedAction.Skip, Skip)
                                         .Map(action);
        }
    }
}

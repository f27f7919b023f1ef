// Stand-in for the namespace Enterprise.Common.Localizing of the maker's general utility library.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Enterprise.Common.Localizing
{
    /// <summary>Gives the localized text of a named resource string (a service).</summary>
    public interface IResourceProvider
    {
        /// <summary>The text of the resource string with this name (for example "Action_Skip").</summary>
        string GetString(string name);
    }

    /// <summary>
    /// Typed access to the strings of the "Resources.Strings" set: each method fetches the string
    /// of the same name from the provider and fills in its arguments.
    /// </summary>
    public static partial class ResourcesStringsResourceProviderHelper
    {
        public static string GetString_Action_DeleteMessage(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Action_DeleteMessage");
        }

        public static string GetString_Action_DeleteObject(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Action_DeleteObject");
        }

        public static string GetString_Action_Skip(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Action_Skip");
        }

        public static string GetString_Antivirus_NewHeaderName_Info(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeaderName_Info");
        }

        public static string GetString_Antivirus_NewHeaderName_InterceptorStatus(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeaderName_InterceptorStatus");
        }

        public static string GetString_Antivirus_Notification_CleanedObject(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_Notification_CleanedObject");
        }

        public static string GetString_Antivirus_Notification_DeletedObject(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_Notification_DeletedObject");
        }

        public static string GetString_Antivirus_Notification_InfectedAttachmentsRemoved(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_Notification_InfectedAttachmentsRemoved");
        }

        public static string GetString_Antivirus_Notification_MessageBackuped(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_Notification_MessageBackuped");
        }

        public static string GetString_Antivirus_Notification_MessageNotBackuped(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_Notification_MessageNotBackuped");
        }

        public static string GetString_Antivirus_ThreatsSeparator(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_ThreatsSeparator");
        }

        public static string GetString_AttachmentFilteringNotification_FormatViolation(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("AttachmentFilteringNotification_FormatViolation");
        }

        public static string GetString_AttachmentFilteringNotification_MacroViolation(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("AttachmentFilteringNotification_MacroViolation");
        }

        public static string GetString_AttachmentFilteringNotification_MaskViolation(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("AttachmentFilteringNotification_MaskViolation");
        }

        public static string GetString_AttachmentFilteringNotification_PasswordProtectedViolation(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("AttachmentFilteringNotification_PasswordProtectedViolation");
        }

        public static string GetString_AttachmentFilteringNotification_SizeViolation(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("AttachmentFilteringNotification_SizeViolation");
        }

        public static string GetString_AttachmentFiltering_NewHeaderName_InterceptorStatus(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("AttachmentFiltering_NewHeaderName_InterceptorStatus");
        }

        public static string GetString_BulkMessagesFiltering_NotificationSubject(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("BulkMessagesFiltering_NotificationSubject");
        }

        public static string GetString_BulkMessagesFiltering_NotificationTemplate(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("BulkMessagesFiltering_NotificationTemplate");
        }

        public static string GetString_Installer_ServiceName(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Installer_ServiceName");
        }

        public static string GetString_Keywords_MessageTimeoutNotification(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("Keywords_MessageTimeoutNotification"), arg0);
        }

        public static string GetString_Keywords_TimeoutNotification(this IResourceProvider resourceProvider, object arg0, object arg1)
        {
            return Format(resourceProvider.GetString("Keywords_TimeoutNotification"), arg0, arg1);
        }

        public static string GetString_PerformanceCounters_ActiveScanningThreadsByAntivirusDescription(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_ActiveScanningThreadsByAntivirusDescription");
        }

        public static string GetString_PerformanceCounters_AntivirusVerdictDescriptionTemplate(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_AntivirusVerdictDescriptionTemplate");
        }

        public static string GetString_PerformanceCounters_AverageScanningTimeByAntivirusDescription(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_AverageScanningTimeByAntivirusDescription");
        }

        public static string GetString_PerformanceCounters_CleanScansByAntivirus(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_CleanScansByAntivirus");
        }

        public static string GetString_PerformanceCounters_DisinfectedScansByAntivirus(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_DisinfectedScansByAntivirus");
        }

        public static string GetString_PerformanceCounters_FailureScansByAntivirus(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_FailureScansByAntivirus");
        }

        public static string GetString_PerformanceCounters_InfectedScansByAntivirus(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_InfectedScansByAntivirus");
        }

        public static string GetString_PerformanceCounters_LicenseViolationDescription(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_LicenseViolationDescription");
        }

        public static string GetString_PerformanceCounters_PasswordProtectedScansByAntivirus(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_PasswordProtectedScansByAntivirus");
        }

        public static string GetString_PerformanceCounters_ScansPerSecondByAntivirusDescription(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_ScansPerSecondByAntivirusDescription");
        }

        public static string GetString_PerformanceCounters_SuspiciousScansByAntivirus(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_SuspiciousScansByAntivirus");
        }

        public static string GetString_PerformanceCounters_TimedOutScansByAntivirusDescription(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_TimedOutScansByAntivirusDescription");
        }

        public static string GetString_PerformanceCounters_TotalScannedByAntivirusDescription(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("PerformanceCounters_TotalScannedByAntivirusDescription");
        }

        public static string GetString_Service_BusinessRules_AntivirusTransport_BackupMessage(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("Service_BusinessRules_AntivirusTransport_BackupMessage"), arg0);
        }

        public static string GetString_Service_BusinessRules_AntivirusTransport_ProcessException(this IResourceProvider resourceProvider, object arg0, object arg1, object arg2, object arg3, object arg4)
        {
            return Format(resourceProvider.GetString("Service_BusinessRules_AntivirusTransport_ProcessException"), arg0, arg1, arg2, arg3, arg4);
        }

        public static string GetString_Service_BusinessRules_AntivirusVsapi_BackupMessage(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("Service_BusinessRules_AntivirusVsapi_BackupMessage"), arg0);
        }

        public static string GetString_Service_BusinessRules_AntivirusVsapi_ObjectDeletedContentPlaceHolder(this IResourceProvider resourceProvider, object arg0, object arg1, object arg2, object arg3)
        {
            return Format(resourceProvider.GetString("Service_BusinessRules_AntivirusVsapi_ObjectDeletedContentPlaceHolder"), arg0, arg1, arg2, arg3);
        }

        public static string GetString_Service_BusinessRules_AntivirusVsapi_ObjectDeletedNamePlaceHolder(this IResourceProvider resourceProvider, object arg0)
        {
            return Format(resourceProvider.GetString("Service_BusinessRules_AntivirusVsapi_ObjectDeletedNamePlaceHolder"), arg0);
        }

        public static string GetString_Service_BusinessRules_AntivirusVsapi_ProcessException(this IResourceProvider resourceProvider, object arg0, object arg1, object arg2, object arg3, object arg4)
        {
            return Format(resourceProvider.GetString("Service_BusinessRules_AntivirusVsapi_ProcessException"), arg0, arg1, arg2, arg3, arg4);
        }

        public static string GetString_Service_Scanning_Antivirus_Engine_ScanningError(this IResourceProvider resourceProvider, object arg0, object arg1, object arg2, object arg3, object arg4)
        {
            return Format(resourceProvider.GetString("Service_Scanning_Antivirus_Engine_ScanningError"), arg0, arg1, arg2, arg3, arg4);
        }

        public static string GetString_Statistics_Antivirus_AttachmentFiltering(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Statistics_Antivirus_AttachmentFiltering");
        }

        public static string GetString_Statistics_DetectedByKsn(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Statistics_DetectedByKsn");
        }

        private static string Format(string template, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, template, args);
        }
    }

    /// <summary>
    /// Typed access to the strings of the "Resources.BrandInvariant" set (header names and values
    /// that stay the same for every brand): each method fetches the string of the same name.
    /// </summary>
    public static class ResourcesBrandInvariantResourceProviderHelper
    {
        public static string GetString_Antivirus_NewHeaderName_AttachmentFilterTriggeredFilters(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeaderName_AttachmentFilterTriggeredFilters");
        }

        public static string GetString_Antivirus_NewHeaderName_AttachmentFilterTriggeredRules(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeaderName_AttachmentFilterTriggeredRules");
        }

        public static string GetString_Antivirus_NewHeader_AttachmentFilterScanResultClean(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeader_AttachmentFilterScanResultClean");
        }

        public static string GetString_Antivirus_NewHeader_AttachmentFilterScanResultFilterByMask(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeader_AttachmentFilterScanResultFilterByMask");
        }

        public static string GetString_Antivirus_NewHeader_AttachmentFilterScanResultFormatFilter(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeader_AttachmentFilterScanResultFormatFilter");
        }

        public static string GetString_Antivirus_NewHeader_AttachmentFilterScanResultMacroFilter(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeader_AttachmentFilterScanResultMacroFilter");
        }

        public static string GetString_Antivirus_NewHeader_AttachmentFilterScanResultPasswordProtectedFilter(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeader_AttachmentFilterScanResultPasswordProtectedFilter");
        }

        public static string GetString_Antivirus_NewHeader_AttachmentFilterScanResultSizeFilter(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeader_AttachmentFilterScanResultSizeFilter");
        }

        public static string GetString_Antivirus_NewHeader_BodyScanResultKeywordsFilter(this IResourceProvider resourceProvider)
        {
            return resourceProvider.GetString("Antivirus_NewHeader_BodyScanResultKeywordsFilter");
        }

    }

    /// <summary>
    /// Localizes enum values through the resource provider: the resource name is the value's
    /// <see cref="DescriptionAttribute"/> text, or "EnumType_Value" when it has none; a missing
    /// string gives the value's name.
    /// </summary>
    public static class AttributeBasedEnumValueLocalizer<TEnum> where TEnum : struct, Enum
    {
        public static string GetLocalizedValue(TEnum value, IResourceProvider resourceProvider)
        {
            var name = value.ToString();
            var field = typeof(TEnum).GetField(name, BindingFlags.Public | BindingFlags.Static);
            var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            var resourceName = attribute != null ? attribute.Description : typeof(TEnum).Name + "_" + name;

            var localized = resourceProvider.GetString(resourceName);
            return string.IsNullOrEmpty(localized) ? name : localized;
        }
    }
}

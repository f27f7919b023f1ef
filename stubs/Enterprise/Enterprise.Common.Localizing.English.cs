// Stand-in for the product's English resource strings ("Resources.Strings", "Resources.BrandInvariant" and the verdict names).
using System;
using System.Collections.Generic;

namespace Enterprise.Common.Localizing
{
    /// <summary>
    /// English text for every resource name the code asks for; <c>{0}</c>... where the typed helper passes arguments.
    /// An unknown name gives the name itself.
    /// </summary>
    public sealed class EnglishResourceProvider : IResourceProvider
    {
        private const string MessageDetails = "\r\nFrom: {1}\r\nSubject: {2}\r\nSubmitted: {3}\r\nTo: {4}";

        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            // Actions shown in notifications.
            { "Action_DeleteMessage", "Message deleted" },
            { "Action_DeleteObject", "Object deleted" },
            { "Action_Skip", "Skipped" },
            { "Antivirus_Notification_CleanedObject", "Cleaned" },
            { "Antivirus_Notification_DeletedObject", "Deleted" },
            { "Antivirus_Notification_InfectedAttachmentsRemoved", "Infected attachments removed" },
            { "Antivirus_Notification_MessageBackuped", "A copy of the message was saved in backup." },
            { "Antivirus_Notification_MessageNotBackuped", "The message was not saved in backup." },
            { "Antivirus_ThreatsSeparator", ", " },

            // Header names and values.
            { "Antivirus_NewHeaderName_InterceptorStatus", "X-Antivirus-Interceptor-Status" },
            { "Antivirus_NewHeaderName_Info", "X-Antivirus-Info" },
            { "AttachmentFiltering_NewHeaderName_InterceptorStatus", "X-AttachmentFiltering-Interceptor-Status" },
            { "Antivirus_NewHeaderName_AttachmentFilterTriggeredRules", "X-AttachmentFiltering-Triggered-Rules" },
            { "Antivirus_NewHeaderName_AttachmentFilterTriggeredFilters", "X-AttachmentFiltering-Triggered-Filters" },
            { "Antivirus_NewHeader_AttachmentFilterScanResultClean", "Clean" },
            { "Antivirus_NewHeader_AttachmentFilterScanResultFilterByMask", "FilterByMask" },
            { "Antivirus_NewHeader_AttachmentFilterScanResultFormatFilter", "FilterByFormat" },
            { "Antivirus_NewHeader_AttachmentFilterScanResultSizeFilter", "FilterBySize" },
            { "Antivirus_NewHeader_AttachmentFilterScanResultMacroFilter", "FilterByMacro" },
            { "Antivirus_NewHeader_AttachmentFilterScanResultPasswordProtectedFilter", "FilterByPasswordProtected" },
            { "Antivirus_NewHeader_BodyScanResultKeywordsFilter", "FilterByKeywords" },

            // Attachment filtering reasons.
            { "AttachmentFilteringNotification_SizeViolation", "the attachment is larger than allowed" },
            { "AttachmentFilteringNotification_FormatViolation", "the file format is forbidden" },
            { "AttachmentFilteringNotification_MaskViolation", "the file name matches a forbidden mask" },
            { "AttachmentFilteringNotification_MacroViolation", "the document contains macros" },
            { "AttachmentFilteringNotification_PasswordProtectedViolation", "the archive is password protected" },

            // Bulk messages filtering (the template uses the %NAME% placeholders of BulkMessagesFilteringEntityProvider).
            { "BulkMessagesFiltering_NotificationSubject", "Bulk mailing limit exceeded" },
            {
                "BulkMessagesFiltering_NotificationTemplate",
                "<p>The sender %FROM% sent more than %BULK_LIMIT% messages within %BULK_PERIOD% minutes.</p>" +
                "<p>Message: %SUBJECT% (%MESSAGE_ID%) to %TO%.<br/>Action: %ACTION%.<br/>Server: %SERVER_NAME%.</p>"
            },

            { "Installer_ServiceName", "Anti-Virus for Exchange service" },

            // Keyword scanning timeouts: {0} subject, {1} the keywords one per line.
            { "Keywords_MessageTimeoutNotification", "Keyword scanning of the message \"{0}\" timed out." },
            { "Keywords_TimeoutNotification", "Keyword scanning of the message \"{0}\" timed out for these keywords:\r\n{1}" },

            // Performance counters.
            { "PerformanceCounters_TotalScannedByAntivirusDescription", "Number of objects scanned by the anti-virus." },
            { "PerformanceCounters_ScansPerSecondByAntivirusDescription", "Number of anti-virus scans per second." },
            { "PerformanceCounters_AverageScanningTimeByAntivirusDescription", "Average duration of an anti-virus scan." },
            { "PerformanceCounters_ActiveScanningThreadsByAntivirusDescription", "Number of threads scanning with the anti-virus now." },
            { "PerformanceCounters_AntivirusVerdictDescriptionTemplate", "Number of anti-virus scans with the verdict \"{0}\"." },
            { "PerformanceCounters_CleanScansByAntivirus", "Clean" },
            { "PerformanceCounters_DisinfectedScansByAntivirus", "Disinfected" },
            { "PerformanceCounters_FailureScansByAntivirus", "Failure" },
            { "PerformanceCounters_InfectedScansByAntivirus", "Infected" },
            { "PerformanceCounters_PasswordProtectedScansByAntivirus", "Password protected" },
            { "PerformanceCounters_SuspiciousScansByAntivirus", "Suspicious" },
            { "PerformanceCounters_TimedOutScansByAntivirusDescription", "Timed out" },
            { "PerformanceCounters_LicenseViolationDescription", "License violation" },
            { "Statistics_Antivirus_AttachmentFiltering", "Attachment filtering" },
            { "Statistics_DetectedByKsn", "Detected by the reputation cloud" },

            // Log texts: {0} the subject / the error, then the message details.
            { "Service_BusinessRules_AntivirusTransport_BackupMessage", "The message \"{0}\" was saved in backup." },
            { "Service_BusinessRules_AntivirusVsapi_BackupMessage", "The message \"{0}\" was saved in backup." },
            { "Service_BusinessRules_AntivirusTransport_ProcessException", "Anti-virus processing of a message failed: {0}" + MessageDetails },
            { "Service_BusinessRules_AntivirusVsapi_ProcessException", "Anti-virus processing of a message failed: {0}" + MessageDetails },
            { "Service_Scanning_Antivirus_Engine_ScanningError", "The anti-virus engine could not scan the object \"{0}\"." + MessageDetails },

            // VSAPI replacement of a deleted object: {0} bases date, {1} file name, {2} server, {3} threat; the name: {0} file name.
            {
                "Service_BusinessRules_AntivirusVsapi_ObjectDeletedContentPlaceHolder",
                "The object \"{1}\" was deleted by the anti-virus on the server {2} because it contains {3} (anti-virus bases of {0})."
            },
            { "Service_BusinessRules_AntivirusVsapi_ObjectDeletedNamePlaceHolder", "{0}.deleted.txt" },

            // EWS scanning.
            { "EwsBackgroundScan_WrongEwsVersion", "The EWS service {0} does not support the version needed to scan {1}: {2}" },
            { "EwsBackgroundScan_EwsServiceAddressNotFoundErrorTextDefaultUsed", "No local EWS address was found; the configured address {0} is used." },
            { "EwsBackgroundScan_PublicFolderNotScannedNoItems", "The public folder {0} was not scanned: it holds no items." },
            { "EwsBackgroundScan_PublicFolderNotScannedWrongPermissions", "The public folder {0} was not scanned: no permission to read it." },
            { "EwsBackgroundScan_PublicFolderNotScanned", "The public folder {0} was not scanned: {1}" },
            { "EwsScan_PublicNotFound", "The public folder {0} was not found." },
            { "EwsScan_PublicFolderError", "An error occurred while scanning the public folder {0}." },
            { "EwsScan_MailboxNotFound", "The mailbox {0} was not found." },
            { "EwsScan_MailboxScanError", "An error occurred while scanning the mailbox {0}." },
            { "EwsScan_Abortion", "The scan was stopped." },

            // Verdict names (AttributeBasedEnumValueLocalizer<BusinessRulesAntivirusVerdict>: "EnumType_Value"; aliases included).
            { "BusinessRulesAntivirusVerdict_None", "Clean" },
            { "BusinessRulesAntivirusVerdict_Clean", "Clean" },
            { "BusinessRulesAntivirusVerdict_NotInfected", "Clean" },
            { "BusinessRulesAntivirusVerdict_Detected", "Infected" },
            { "BusinessRulesAntivirusVerdict_Infected", "Infected" },
            { "BusinessRulesAntivirusVerdict_Disinfected", "Disinfected" },
            { "BusinessRulesAntivirusVerdict_Suspicious", "Suspicious" },
            { "BusinessRulesAntivirusVerdict_Protected", "Password protected" },
            { "BusinessRulesAntivirusVerdict_PasswordProtected", "Password protected" },
            { "BusinessRulesAntivirusVerdict_Timeout", "Timed out" },
            { "BusinessRulesAntivirusVerdict_TimedOut", "Timed out" },
            { "BusinessRulesAntivirusVerdict_Skipped", "Timed out" },
            { "BusinessRulesAntivirusVerdict_Error", "Error" },
            { "BusinessRulesAntivirusVerdict_Failure", "Error" },
            { "BusinessRulesAntivirusVerdict_Ksn", "Detected by the reputation cloud" },
            { "BusinessRulesAntivirusVerdict_KsnVerdict", "Detected by the reputation cloud" },
            { "BusinessRulesAntivirusVerdict_LicenseRequired", "License required" },
            { "BusinessRulesAntivirusVerdict_LicenseViolation", "License required" },
            { "BusinessRulesAntivirusVerdict_AttachmentFiltering", "Attachment filtering" },
            { "BusinessRulesAntivirusVerdict_MultipleInfectedObjectOrManyAttachmentMatches", "Attachment filtering" }
        };

        public string GetString(string name)
        {
            if (name == null)
            {
                return null;
            }

            return Texts.TryGetValue(name, out var text) ? text : name;
        }
    }
}

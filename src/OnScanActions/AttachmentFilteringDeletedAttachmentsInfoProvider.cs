/*
 * Builds the text attachment that is added after attachment filtering removes objects. Its name is
 * localized once at construction, and its body is rendered from the attachment-filtering
 * replacement-file template, with both the removed object names and the names of the triggered
 * rules filled in. The template configuration is loaded again on every GetAttachmentToAddInfo
 * call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Configuration.SecurityForExchange;
using Configuration.SecurityForExchange.AttachmentFiltering;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Mailing;
using Enterprise.Configuration;
using Enterprise.Notifications;
using Enterprise.Notifications.Transformation;
using InterceptorContext;
namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class AttachmentFilteringDeletedAttachmentsInfoProvider
    {
        /// <summary>
        /// Chosen once in the constructor from the culture, so every attachment produced by this
        /// instance has the same name.
        /// </summary>
        private readonly string              _attachmentName;
        private readonly IConfigurationLoader _configurationLoader;
        private readonly ITemplateTransformer _templateTransformer;

        public AttachmentFilteringDeletedAttachmentsInfoProvider(CultureInfo         cultureInfo,
                                                                 IConfigurationLoader configurationLoader,
                                                                 ITemplateTransformer templateTransformer)
        {
            _attachmentName      = GetAttachmentName(cultureInfo);
            _configurationLoader = configurationLoader;
            _templateTransformer = templateTransformer;
        }

        public AttachmentToAddInfo GetAttachmentToAddInfo(IEnumerable<string> removedObjectNames, IEnumerable<string> ruleNames)
        {
            return new AttachmentToAddInfo(_attachmentName, GetContents(removedObjectNames, ruleNames));
        }

        private string GetContents(IEnumerable<string> removedObjectNames, IEnumerable<string> ruleNames)
        {
            var configuration = _configurationLoader.Load<IAttachmentFilteringReplacementFileContentSubset>();
            var template = configuration.Content;

            // The template is transformed with both lists and then passed through
            // MessageBodyFormatter.Denormalize before it is used as the attachment contents.
            return MessageBodyFormatter.Denormalize(_templateTransformer.Transform(template, GetEntityValueProvider(removedObjectNames, ruleNames)));
        }

        private static IEntityValueProvider GetEntityValueProvider(IEnumerable<string> removedObjectNames, IEnumerable<string> ruleNames)
        {
            var deletedObjectsList = removedObjectNames.JoinToString(Environment.NewLine, removedObjectName => "- " + removedObjectName);
            // Formatted the same way as the object list: one "- " prefixed line per rule, so ["Exe
            // rule", "Size rule"] gives two lines.
            var rulesNames         = ruleNames.JoinToString(Environment.NewLine, ruleName => "- " + ruleName);

            // The template can use both DELETED_OBJECT_LIST and RULE_NAME_LIST; these are the only
            // two values this provider supplies.
            return new EntityValueProvider(new Dictionary<string, string>
            {
                {"DELETED_OBJECT_LIST", deletedObjectsList},
                {"RULE_NAME_LIST", rulesNames}
            });
        }
        private string GetAttachmentName(CultureInfo cultureInfo)
        {
            // Only exact culture names are matched; for example, "fr-CA" or "de-CH" gets
            // "filtered_attachments.txt".
            switch (cultureInfo.Name)
            {
                case "de-DE":
                {
                    return "gefilterte_anhaenge.txt";
                }

                case "fr-FR":
                {
                    return "pieces_jointes_filtrees.txt";
                }

                default:
                    return "filtered_attachments.txt";
            }
        }
    }
}

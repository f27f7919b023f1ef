/*
 * Builds the text attachment that is added to a message after infected objects have been removed.
 * Its file name is chosen once from the culture, and its body is rendered from the configured
 * antivirus replacement-file template, with the list of deleted object names filled in. The
 * template configuration is loaded again on every GetAttachmentToAddInfo call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Configuration.SecurityForExchange;
using Configuration.SecurityForExchange.Antivirus;
using Enterprise.Common;
using Enterprise.Common.Collections;
using Enterprise.Common.Mailing;
using Enterprise.Configuration;
using Enterprise.Notifications;
using Enterprise.Notifications.Transformation;
using InterceptorContext;
namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class AntivirusDeletedAttachmentsInfoProvider
    {
        /// <summary>
        /// Fixed for the lifetime of the instance, because it is computed once in the constructor
        /// from the culture passed in.
        /// </summary>
        private readonly string              _attachmentName;
        private readonly IConfigurationLoader _configurationLoader;
        private readonly ITemplateTransformer _templateTransformer;

        public AntivirusDeletedAttachmentsInfoProvider(CultureInfo         cultureInfo,
                                                       IConfigurationLoader configurationLoader,
                                                       ITemplateTransformer templateTransformer)
        {
            _attachmentName      = GetAttachmentName(cultureInfo);
            _configurationLoader = configurationLoader;
            _templateTransformer = templateTransformer;
        }

        public AttachmentToAddInfo GetAttachmentToAddInfo(IEnumerable<string> removedObjectNames)
        {
            return new AttachmentToAddInfo(_attachmentName, GetContents(removedObjectNames));
        }

        private string GetContents(IEnumerable<string> removedObjectNames)
        {
            var configuration = _configurationLoader.Load<IAntivirusReplacementFileContentSubset>();
            var template      = configuration.Content;

            // The template is transformed with the deleted-object values first, and the
            // transformed text then goes through MessageBodyFormatter.Denormalize to become the
            // attachment contents.
            return MessageBodyFormatter.Denormalize(_templateTransformer.Transform(template, GetEntityValueProvider(removedObjectNames)));
        }

        private static IEntityValueProvider GetEntityValueProvider(IEnumerable<string> removedObjectNames)
        {
            // Each name becomes its own line with a "- " prefix; for example, ["a.exe", "b.doc"]
            // gives "- a.exe", a newline, then "- b.doc".
            var deletedObjectsList = removedObjectNames.JoinToString(Environment.NewLine, removedObjectName => "- " + removedObjectName);

            // DELETED_OBJECT_LIST is the only placeholder value this provider supplies to the
            // template.
            return new EntityValueProvider(new Dictionary<string, string>
                                           {
                                               {"DELETED_OBJECT_LIST", deletedObjectsList}
                                           });
        }

        private string GetAttachmentName(CultureInfo cultureInfo)
        {
            // Only the exact culture names are matched, so a culture such as "de-AT" or "fr-CA"
            // falls through to the English default name.
            switch(cultureInfo.Name)
            {
                case "de-DE":
                {
                    return "geloeschte_anhaenge.txt";
                }

                case "fr-FR":
                {
                    return "pieces_jointes_supprimees.txt";
                }

                default:
                    return "deleted_attachments.txt";
            }
        }
    }
}

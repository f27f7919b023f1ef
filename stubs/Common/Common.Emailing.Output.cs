// Stand-in for the product's e-mail sending service (Common.Emailing): writes each e-mail as an .eml file into the output folder.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Enterprise.Common.Mailing;
using MimeKit;

namespace Common.Emailing
{
    /// <summary>Sends nothing: writes each e-mail as "notification-TIME-N.eml" into the output folder.</summary>
    public sealed class FileEmailSender : IAsyncEmailSender
    {
        private const string SenderAddress = "antivirus@localhost";

        private static int _counter;

        private readonly string _outputFolder;

        public FileEmailSender(string outputFolder)
        {
            _outputFolder = outputFolder;
        }

        public void AsyncSendEmail(IEmailMessage message)
        {
            var mimeMessage = new MimeMessage();
            mimeMessage.From.Add(MailboxAddress.Parse(SenderAddress));
            foreach (var recipient in message.ToRecipients)
            {
                mimeMessage.To.Add(MailboxAddress.Parse(recipient));
            }

            mimeMessage.Subject = message.Subject ?? string.Empty;
            mimeMessage.Body = new TextPart(message.BodyType == EmailMessageBodyType.Html ? "html" : "plain")
            {
                Text = message.Body ?? string.Empty
            };

            System.IO.Directory.CreateDirectory(_outputFolder);
            var fileName = string.Format(
                CultureInfo.InvariantCulture,
                "notification-{0:yyyyMMdd-HHmmss-fff}-{1}.eml",
                DateTime.Now,
                Interlocked.Increment(ref _counter));
            mimeMessage.WriteTo(Path.Combine(_outputFolder, fileName));
        }
    }
}

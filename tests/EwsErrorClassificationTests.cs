using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BusinessRules.Antivirus.EwsBackgroundScanning;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi;
using BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering;
using Enterprise.Common.Logging;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    /// <summary>Which EWS failures a scan logs and skips, and which abort the whole EWS scan.</summary>
    public class EwsErrorClassificationTests
    {
        [Theory]
        [InlineData(ServiceError.ErrorNonExistentMailbox)]
        [InlineData(ServiceError.ErrorItemNotFound)]
        [InlineData(ServiceError.ErrorInvalidAttachmentId)]
        [InlineData(ServiceError.ErrorMessageSizeExceeded)]
        [InlineData(ServiceError.ErrorMimeContentConversionFailed)]
        [InlineData(ServiceError.ErrorContentConversionFailed)]
        public void Routine_server_errors_are_expected_and_logged_as_information(ServiceError errorCode)
        {
            // Each code here is a per-item answer from the server. Both the classifier and the
            // handler must agree that it is expected, and the handler must write exactly one
            // information line for it.
            var exception = new ServiceResponseException(errorCode, "failed");
            var logger = new RecordingLogger();

            Assert.True(exception.IsExpectedException());
            // A true result means the failure was logged, so the scan can skip the item and go on.
            Assert.True(EwsExceptionsHandling.TryHandleExpectedException(exception, logger));
            Assert.Single(logger.Information);
        }

        [Fact]
        public void Other_failures_are_unexpected_and_not_logged()
        {
            var logger = new RecordingLogger();
            // NoError is listed so that a response exception with no real code is not taken as
            // expected. A wrapped socket timeout is also unexpected here, even though the scan
            // reports it as an unreachable server.
            var unexpected = new Exception[]
            {
                new ServiceResponseException(ServiceError.ErrorImpersonationDenied, "denied"),
                new ServiceResponseException(ServiceError.NoError, "no error code"),
                new ServiceRequestException("timed out", new SocketException((int)SocketError.TimedOut)),
                new InvalidOperationException("not from EWS"),
            };

            foreach (var exception in unexpected)
            {
                Assert.False(exception.IsExpectedException(), exception.Message);
                Assert.False(EwsExceptionsHandling.TryHandleExpectedException(exception, logger), exception.Message);
            }

            // One logger is shared by all four cases, so an empty list shows that none of them was
            // logged.
            Assert.Empty(logger.Information);
            // A failed attachment deletion is expected whatever its error code.
            Assert.True(new DeleteAttachmentException("gone").IsExpectedException());
        }

        [Fact]
        public void Denied_impersonation_and_http_503_abort_the_scan_other_remote_errors_skip_the_mailbox()
        {
            // A denied impersonation affects every mailbox, so the report carries a critical
            // exception instead of a skip.
            Assert.NotEmpty(ScanFailingWith(new ServiceResponseException(ServiceError.ErrorImpersonationDenied, "denied")).Report.CriticalException);
            // The scanner reads the HttpWebResponse of a real WebException, which is why
            // ServiceUnavailable answers from a local socket.
            Assert.NotEmpty(ScanFailingWith(new ServiceRemoteException("unavailable", ServiceUnavailable())).Report.CriticalException);

            // A missing mailbox is expected. The report still completes, with one information line
            // and no error.
            var missing = ScanFailingWith(new ServiceResponseException(ServiceError.ErrorNonExistentMailbox, "no mailbox"));
            Assert.Empty(missing.Report.CriticalException);
            Assert.True(missing.Report.IsCompleted);
            Assert.Single(missing.Logger.Information);
            Assert.Empty(missing.Logger.Errors);
        }

        [Theory]
        [InlineData(SocketError.TimedOut, true)]
        [InlineData(SocketError.ConnectionRefused, true)]
        [InlineData(SocketError.HostUnreachable, false)]
        public void Only_socket_timeouts_and_refusals_are_reported_as_an_unreachable_server(SocketError socketError, bool unreachable)
        {
            // SocketException takes the native error code, hence the cast to int.
            var scan = ScanFailingWith(new ServiceRequestException("request failed", new SocketException((int)socketError)));

            Assert.Empty(scan.Report.CriticalException);
            Assert.Equal(unreachable, scan.Logger.Errors.Exists(error => error.Contains("Make sure that the server is available")));
            // The generic "inaccessible" warning is written only when the server is not known to be unreachable.
            Assert.Equal(!unreachable, scan.Logger.Warnings.Exists(warning => warning.Contains("inaccessible")));
        }

        [Fact]
        public void A_retried_attachment_load_holds_the_content_once()
        {
            var stream = new MemoryStream();
            // A zero delay keeps the retry instant. Each run logs to its own folder.
            var executer = new RecoverableEwsExecuter(TimeSpan.Zero, new FileSupportInformationLogger(Path.Combine(Path.GetTempPath(), "ews-retry-" + Guid.NewGuid().ToString("N"))), 3);

            // The first Load writes "cont" and then throws. If the retry appended to that, the
            // stream would hold "contcontent", 11 bytes instead of 7.
            new RecoverableFileAttachment(executer, new FailingOnceAttachment()).Load(stream);

            Assert.Equal("content", Encoding.ASCII.GetString(stream.ToArray()));
        }

        private static (EwsMessagesScanningReport Report, RecordingLogger Logger) ScanFailingWith(Exception exception)
        {
            var logger = new RecordingLogger();
            var report = new EwsMessagesScanningReport();
            // The enumerator factory fails first, so the message scanner and the resources are never reached.
            var scanner = new AntivirusMailboxScanner(new ThrowingEnumeratorFactory(exception), null, logger, null, null);
            scanner.ScanMailbox(
                new MailboxDescriptor(Guid.NewGuid(), "user@example.test", null, "Mailbox Database 01"),
                new MailBoxScanParameters("https://mail.example.test/EWS/Exchange.asmx", false, 0, true),
                report);
            return (report, logger);
        }

        /// <summary>The WebException an HTTP request gets from a server answering 503 (a one-shot local server).</summary>
        private static WebException ServiceUnavailable()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
            // below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var server = Task.Run(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var buffer = new byte[4096];
                        var request = string.Empty;
                        // Read until the blank line that ends the request headers, so the answer
                        // follows a complete request.
                        while (!request.Contains("\r\n\r\n"))
                        {
                            request += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                        }

                        // Content-Length 0 and Connection: close let the client end the response
                        // without waiting for more bytes.
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.1 503 Service Unavailable\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(answer, 0, answer.Length);
                    }
                });
#pragma warning disable SYSLIB0014 // WebRequest is obsolete, but the scanner reads the HttpWebResponse of a WebException.
                var webRequest = WebRequest.Create("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/EWS/Exchange.asmx");
#pragma warning restore SYSLIB0014
                // GetResponse throws WebException for the 503 status, and the exception carries
                // the response.
                var exception = Assert.Throws<WebException>(() => webRequest.GetResponse());
                // Waiting lets the connection finish, and rethrows any failure of the server task,
                // before the listener stops.
                server.Wait();
                return exception;
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion throws.
                listener.Stop();
            }
        }

        /// <summary>An attachment whose first download breaks off after a part of its content.</summary>
        private sealed class FailingOnceAttachment : IEwsFileAttachment
        {
            /// <summary>
            /// Set by the first Load, so only that call fails.
            /// </summary>
            private bool _failed;

            public string Id => "attachment";
            public string Name { get; set; }
            public string ContentType => "text/plain";

            public void Load(Stream stream)
            {
                var content = Encoding.ASCII.GetBytes("content");
                // The first call writes 4 of the 7 bytes, and any later call writes all 7.
                stream.Write(content, 0, _failed ? content.Length : 4);
                if (!_failed)
                {
                    _failed = true;
                    // The test depends on the recovering executer retrying this request failure.
                    throw new ServiceRequestException("connection reset", new IOException("reset"));
                }
            }
        }

        private sealed class ThrowingEnumeratorFactory : IMailboxEnumeratorFactory
        {
            private readonly Exception _exception;

            public ThrowingEnumeratorFactory(Exception exception)
            {
                _exception = exception;
            }

            /// <summary>
            /// Throwing at creation means ScanMailbox meets the exception before any enumeration.
            /// </summary>
            public MailboxEnumerator Create(MailboxDescriptor mailbox, MailBoxScanParameters scanParameters)
            {
                throw _exception;
            }
        }
    }

    /// <summary>Keeps what a component writes to its log, by kind.</summary>
    internal sealed class RecordingLogger : IComponentLogger
    {
        public List<string> Information { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();
        public List<string> Errors { get; } = new List<string>();

        /// <summary>
        /// Every severity counts as information here.
        /// </summary>
        public void Write(EventSeverity severity, string message) => Information.Add(message);
        public void WriteVerbose(string message) { }
        public void WriteInformation(string message) => Information.Add(message);
        public void WriteException(Exception exception) => Errors.Add(exception.Message);
        public void WriteException(string message, Exception exception) => Errors.Add(message);
        public void WriteError(string message) => Errors.Add(message);
        /// <summary>
        /// Only this overload tells warnings from errors, and the unreachable-server test depends
        /// on that split.
        /// </summary>
        public void WriteException(string message, Exception exception, bool isError) => (isError ? Errors : Warnings).Add(message);
    }
}

/*
 * MIME type strings for plain text and HTML bodies.
 */
namespace BusinessRules.Antivirus {

    public static class MimeType {

        public const string Text = "text/plain";
        public const string Html = "text/html";

    }

}

/*
 * Decorates a file attachment so that downloading its content runs through the recoverable
 * executer. Id, name and content type pass straight to the wrapped attachment.
 */
using System.IO;

namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering
{
    public sealed class RecoverableFileAttachment : IEwsFileAttachment
    {
        private readonly IRecoverableEwsExecuter _recoverableEwsExecuter;
        private readonly IEwsFileAttachment _wrapped;

        public RecoverableFileAttachment(IRecoverableEwsExecuter recoverableEwsExecuter, IEwsFileAttachment wrapped)
        {
            _recoverableEwsExecuter = recoverableEwsExecuter;
            _wrapped = wrapped;
        }

        public string Id { get { return _wrapped.Id; } }

        public string Name
        {
            get { return _wrapped.Name; }
            set { _wrapped.Name = value; }
        }

        public string ContentType { get { return _wrapped.ContentType; } }

        public void Load(Stream stream)
        {
            // A retry writes into the same stream, so each attempt first drops the bytes a failed
            // attempt wrote after the start.
            long start = stream.Position;
            // This needs a stream that supports seeking, setting its length and writing. For
            // example, a stream at position 10 whose failed attempt wrote up to 400 is cut back to
            // 10 before the next try, so anything written before the call is kept.
            _recoverableEwsExecuter.Execute(() =>
            {
                stream.SetLength(start);
                stream.Position = start;
                _wrapped.Load(stream);
            });
        }
    }
}

/*
 * Decorates an item attachment so that fetching its embedded item runs through the recoverable
 * executer, while id, name and content type pass straight through.
 */
namespace BusinessRules.Antivirus.EwsBackgroundScanning.EwsApi.EwsFaultRecovering
{
    public sealed class RecoverableItemAttachment : IEwsItemAttachment
    {
        private readonly IEwsItemAttachment _wrapped;
        private readonly IRecoverableEwsExecuter _recoverableEwsExecuter;

        public RecoverableItemAttachment(IRecoverableEwsExecuter recoverableEwsExecuter, IEwsItemAttachment wrapped)
        {
            _wrapped = wrapped;
            _recoverableEwsExecuter = recoverableEwsExecuter;
        }

        public string Id { get { return _wrapped.Id; } }

        public string Name
        {
            get { return _wrapped.Name; }
            set { _wrapped.Name = value; }
        }

        public string ContentType { get { return _wrapped.ContentType; } }

        public IEwsItem Item
        {
            // If the inner lazy load fails, that wrapper stays unloaded, so a retry here loads
            // again. Calls on the returned item are not themselves routed through the executer.
            get { return _recoverableEwsExecuter.Execute(() => _wrapped.Item); }
        }
    }
}

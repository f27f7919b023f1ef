/*
 * Supplies the bases update status for the inherited bases-status check. It takes that status from
 * a shared AntivirusBasesStatusHolder, so the transport and mailbox variants decide from the same
 * status object. The holder is given once at construction and read again on each call.
 */
using Enterprise.Common;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    /// <summary>
    /// The filter that depends on the bases status.
    /// </summary>
    public abstract class AntivirusBasesStatusBasedFilter<TMessage> : BasesStatusBasedFilter<TMessage>
       where TMessage : IMessage
    {
        #region Fields

        /// <summary>
        /// Shared with the other bases-status filters that are given the same holder instance.
        /// </summary>
        private readonly AntivirusBasesStatusHolder _basesStatusHolder;

        #endregion

        protected AntivirusBasesStatusBasedFilter(IFilterLogger<TMessage> filterlogger, string interceptorStatusHeaderName, AntivirusBasesStatusHolder basesStatusHolder)
            : base(filterlogger, interceptorStatusHeaderName)
        {
            _basesStatusHolder = basesStatusHolder;
        }

        protected override Enterprise.Configuration.Subsets.Updates.IUpdateStatus GetUpdateStatus()
        {
            // Reads the holder's StatusSubset on each call instead of caching it at construction.
            return _basesStatusHolder.StatusSubset;
        }
    }
}

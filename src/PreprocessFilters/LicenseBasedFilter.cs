/*
 * Skips messages while the license is not functional. For every handled message it records a
 * statistics entry with the LicenseRequired verdict under the source given by the concrete
 * subclass. Each skip check gets a fresh licensing status and logger through the factory delegates
 * in the parameters object, writes the status to the licensing log, and then decides from
 * IsFunctional. It also handles PreprocessFilterTask by unwrapping its message into the same
 * Handle path.
 */
using Enterprise.Common;

using Enterprise.Common.Logging;

using Enterprise.Pelnelix.Interfaces.Licensing;
using Enterprise.Licensing;
using Enterprise.Statistics.Schema;

using InterceptorContext;

using BusinessRules.Scanning;
using BusinessRules.Scanning.Logging;
using Common.Statistics;

namespace BusinessRules.Antivirus.PreprocessFilters
{
    /// <summary>
    /// The filter which check whether license is expired. If so, skip message processing..
    /// </summary>
    public abstract class LicenseBasedFilter<TMessage> : PreprocessFilter<TMessage>, IHandler<PreprocessFilterTask<TMessage>> where TMessage : IMessage
    {
        #region Fields

        private readonly LicenseBasedFilterParameters<TMessage> _parameters;
        /// <summary>
        /// Set by each subclass to tell gateway and mailbox records apart.
        /// </summary>
        private readonly AntivirusStatisticsElementSource _source;

        #endregion

        /// <summary>
        /// Creates new instance of the <see cref="LicenseBasedFilter{TMessage}"/> class.
        /// </summary>
        /// <param name="parameters">Filter construction parameters.</param>
        /// <param name="source">Where statistic element came from.</param>
        protected LicenseBasedFilter(LicenseBasedFilterParameters<TMessage> parameters, AntivirusStatisticsElementSource source)
            : base(parameters.Filterlogger)
        {
            _parameters = parameters;
            _source = source;
        }

        public override void Handle(TMessage message)
        {
            base.Handle(message);

            // LicenseRequired is recorded whatever the license check decided for this message.
            _parameters.StatisticsComponentDataSink().PutData(
                new AntivirusStatisticsComponentData(
                    _parameters.ServerIdentifier,
                    _source,
                    BusinessRulesAntivirusVerdict.LicenseRequired,
                    InterceptorContext.FilterAction.DeliverNormally,
                    (int)message.Size));
        }

        /// <summary>
        /// This explicit interface implementation is reachable only through an IHandler reference,
        /// and it passes the task's message to the virtual Handle.
        /// </summary>
        void IHandler<PreprocessFilterTask<TMessage>>.Handle(PreprocessFilterTask<TMessage> task)
        {
            Handle(task.Message);
        }

        public override string ToString()
        {
            // A fixed name that is shared by every subclass.
            return "LicenseBasedFilter";
        }

        protected override bool MustMessageBeSkipped(TMessage message)
        {
            // Fetched again on each message, so a license change takes effect on the next check.
            var licenseStatus = _parameters.GetLicensingStatusProvider().GetLicensingStatusInfo();
            // GetNotNull is given a ContractViolationException factory for the case where
            // GetLogger returns null.
            var logger = _parameters.GetLogger().GetNotNull(() => new ContractViolationException("GetLogger() return null"));

            // The licensing status is logged on every check, before the decision is returned.
            LicenseLogHelper.WriteToLog(logger, licenseStatus, _parameters.ResourceProvider);
            // Negated because true means skip: a non-functional license skips the message.
            return !licenseStatus.IsFunctional;
        }
    }
}

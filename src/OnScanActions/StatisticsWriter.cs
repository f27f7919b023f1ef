/*
 * Turns the outcome of each scanned message into statistics records sent to a sink, tagged with
 * the server identifier and data source given at construction. A transport context yields one
 * record per detection kind (attachment filtering and antivirus), or, when neither detects
 * anything, one not-infected or timed-out record. A mailbox context yields its verdict directly.
 * Write adds an extra KsnVerdict record whenever IsDetectedByKsn is true.
 */
using BusinessRules.Scanning;
using Common.Statistics;
using InterceptorContext;
using Enterprise.AmPDK.Interfaces;
using Enterprise.Scanning.Antivirus;
using Enterprise.Statistics.Schema;

namespace BusinessRules.Antivirus.OnScanActions
{
    public sealed class StatisticsWriter
    {
        private readonly AntivirusStatisticsElementSource _dataSource;
        private readonly string _serverIdentifier;
        private readonly IStatisticsComponentDataSink _statisticsComponentDataSink;

        public StatisticsWriter(AntivirusStatisticsElementSource dataSource, IStatisticsComponentDataSink statisticsComponentDataSink, string serverIdentifier)
        {
            _dataSource = dataSource;
            _statisticsComponentDataSink = statisticsComponentDataSink;
            _serverIdentifier = serverIdentifier;
        }

        public void OnMessageScanned(IAntivirusTransportMessageScanContext messageScanContext)
        {
            // The attachment-filter check and the antivirus check are independent, so a message
            // detected by both produces two verdict records with the same filter action and size.
            if (messageScanContext.IsAttachmentFilteringEnabledAndDetected())
            {
                WriteAntivirusTransportVerdict(messageScanContext, BusinessRulesAntivirusVerdict.MultipleInfectedObjectOrManyAttachmentMatches);
            }

            if (messageScanContext.IsAntivirusEnabledAndDetected())
            {
                WriteAntivirusTransportVerdict(messageScanContext, messageScanContext.AntivirusVerdict);
            }

            // This is the fallback when neither detection applies: a message timed out by keywords
            // counts as TimedOut, and anything else counts as NotInfected. Every transport message
            // therefore produces at least one record.
            if (!messageScanContext.IsAntivirusEnabledAndDetected() && !messageScanContext.IsAttachmentFilteringEnabledAndDetected())
            {
                var verdict = messageScanContext.IsTimedOutByKeywords
                    ? BusinessRulesAntivirusVerdict.TimedOut
                    : BusinessRulesAntivirusVerdict.NotInfected;

                WriteAntivirusTransportVerdict(messageScanContext, verdict);
            }
        }

        public void OnMessageScanned(IAntivirusMessageScanContext<IVsapiMessage> messageScanContext)
        {
            // Unlike the transport overload, this records the context's verdict without checking
            // whether scanning was enabled or anything was detected.
            Write(messageScanContext.AntivirusVerdict, messageScanContext.FilterAction, (int) messageScanContext.Message.Size, messageScanContext.IsDetectedByKsn);
        }

        private void WriteAntivirusTransportVerdict(IAntivirusTransportMessageScanContext messageScanContext, BusinessRulesAntivirusVerdict verdict)
        {
            // This shares Write with the mailbox overload, so both paths build records the same
            // way.
            Write(verdict, messageScanContext.FilterAction, (int) messageScanContext.Message.Size, messageScanContext.IsDetectedByKsn);
        }

        private void Write(BusinessRulesAntivirusVerdict verdict, FilterAction action, int size, bool isDetectedByKsn)
        {
            // A KSN detection produces two records, one with KsnVerdict and one with the actual
            // verdict, both carrying the same action and size.
            if (isDetectedByKsn)
            {
                _statisticsComponentDataSink.PutData(new AntivirusStatisticsComponentData(_serverIdentifier, _dataSource, BusinessRulesAntivirusVerdict.KsnVerdict, action, size));
            }

            _statisticsComponentDataSink.PutData(new AntivirusStatisticsComponentData(_serverIdentifier, _dataSource, verdict, action, size));
        }
    }
}

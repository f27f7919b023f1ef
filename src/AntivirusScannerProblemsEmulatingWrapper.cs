/*
 * Decorator around an antivirus scanner. Before each scan it writes a ScanningAttachment event and
 * lets the test problem emulator act, then calls the inner scanner with the same arguments and
 * returns its result unchanged. Both scan entry points follow this order.
 */
using Enterprise.AmPDK.Interfaces;
using Enterprise.Common.Logging;
using Enterprise.Scanning.Antispam;
using Enterprise.Scanning.Antivirus;
using System;

namespace BusinessRules.Antivirus
{
    public sealed class AntivirusScannerProblemsEmulatingWrapper : IProductAntivirusScanner
    {
        private readonly IProductAntivirusScanner _antivirusScanner;
        private readonly IComponentLogger<MessageProcessorEvents> _logger;
        private readonly TestScannerProblemsEmulater _testScannerProblemsEmulater;

        public AntivirusScannerProblemsEmulatingWrapper(
            IProductAntivirusScanner antivirusScanner,
            IComponentLogger<MessageProcessorEvents> logger,
            TestScannerProblemsEmulater testScannerProblemsEmulater)
        {
            _antivirusScanner = antivirusScanner;
            _logger = logger;
            _testScannerProblemsEmulater = testScannerProblemsEmulater;
        }

        public AntivirusScannerResult ScanWithoutCopy(
            AntivirusScanningParameters scanningParameters,
            ContentFilteringParameters contentFilteringParameters,
            ScanObjectDescriptor scanObjectDescriptor)
        {
            // Written first, so the event is logged even when the emulated problem or the scan
            // itself fails afterwards.
            _logger.Write(MessageProcessorEvents.ScanningAttachment);

            // If EmulateProblem throws, the exception propagates to the caller and the inner
            // scanner is never called for this object.
            _testScannerProblemsEmulater.EmulateProblem();

            // The inner result is returned unaltered, so verdicts come only from the wrapped
            // scanner.
            return _antivirusScanner.ScanWithoutCopy(scanningParameters, contentFilteringParameters, scanObjectDescriptor);
        }

        public AntivirusScannerResult Scan(
            AntivirusScanningParameters scanningParameters,
            ContentFilteringParameters contentFilteringParameters,
            ScanObjectDescriptor scanObjectDescriptor,
            Guid modifiedCopy)
        {
            _logger.Write(MessageProcessorEvents.ScanningAttachment);

            _testScannerProblemsEmulater.EmulateProblem();

            // Same order as ScanWithoutCopy; the only difference is that the modified copy
            // identifier is forwarded to the inner scanner's Scan.
            return _antivirusScanner.Scan(scanningParameters, contentFilteringParameters, scanObjectDescriptor, modifiedCopy);
        }
    }
}

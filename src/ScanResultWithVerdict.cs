/*
 * Pairs an antivirus scanner result with a business-rules verdict. Both are set once in the
 * constructor and are read-only afterwards.
 */
namespace BusinessRules.Antivirus
{
    using Enterprise.AmPDK.Interfaces;
    using BusinessRules.Scanning;

    public sealed class ScanResultWithVerdict
    {
        public ScanResultWithVerdict(AntivirusScannerResult antivirusScannerResult, BusinessRulesAntivirusVerdict verdict)
        {
            ScannerResult = antivirusScannerResult;
            Verdict = verdict;
        }

        /// <summary>
        /// Stored exactly as passed, with no null check.
        /// </summary>
        public AntivirusScannerResult ScannerResult { get; private set; }
        public BusinessRulesAntivirusVerdict Verdict { get; private set; }
    }
}

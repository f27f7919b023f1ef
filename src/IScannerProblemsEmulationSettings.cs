namespace BusinessRules.Antivirus
{
    /// <summary>
    /// Engine problems to emulate for testing (section "IScannerProblemsEmulationSettings" of the settings file):
    /// with either set, the start wraps the engine so that each scan first waits, then fails.
    /// </summary>
    public interface IScannerProblemsEmulationSettings
    {
        /// <summary>The message of the exception each scan throws before the engine runs; empty: none.</summary>
        string ErrorMessage { get; set; }

        /// <summary>How long each scan waits before the engine runs, in milliseconds (counts towards the scan timeout).</summary>
        int DelayMilliseconds { get; set; }
    }
}

namespace BusinessRules.Antivirus.VersionProcessor
{
    /// <summary>
    /// Recalculates the VSAPI scanning version kept in the configuration.
    /// </summary>
    public interface IVsapiVersionUpdater
    {
        void UpdateVsapiVersion();
    }
}

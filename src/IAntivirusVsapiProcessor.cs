namespace BusinessRules.Antivirus
{
    /// <summary>
    /// Entry point the Exchange store (VSAPI) calls once per message part.
    /// </summary>
    public interface IAntivirusVsapiProcessor
    {
        AntivirusVsapiProcessorResult Process(AntivirusVsapiProcessorRequest request);
    }
}

namespace BusinessRules.Antivirus
{
    /// <summary>
    /// Entry point the Exchange transport agent calls once per message.
    /// </summary>
    public interface IAntivirusTransportProcessor
    {
        AntivirusTransportProcessorResult Process(AntivirusTransportProcessorRequest request);
    }
}

using Configuration.SecurityForExchange.Antivirus;

namespace BusinessRules.Antivirus {

    /// <summary>
    /// Bulk mail settings. Subscribers should reread them when the change event fires.
    /// </summary>
    public interface ITransportAntivirusBulkMessageFilteringSettings {

        /// <summary>
        /// Представляет настройки фильтрации массовых писем.
        /// </summary>
        IBulkMessagesFilteringSettings BulkMessagesFilteringSettings { get; }

        /// <summary>
        /// Событие, сигнализирующее об изменении настроек фильтрации массовых писем.
        /// </summary>
        event System.Action OnBulkMessagesFilteringSettingsChanged;

    }

}

namespace BusinessRules.Antivirus.EwsBackgroundScanning {
    /// <summary>
    /// Предоставляет адрес сервиса EWS, к которому должен подключиться клиент.
    /// Полезно на случай, если адрес сервера не получается определить автоматически по email-адресу mailbox.
    /// </summary>
    public interface IEwsServiceAddressProvider {

        /// <summary>
        /// Address of the EWS service, used when it cannot be found from the mailbox.
        /// </summary>
        string GetEwsServiceAddress();
    }
}

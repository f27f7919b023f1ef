// Stand-in for the namespace Configuration.SecurityForExchange of the product's configuration library.
namespace Configuration.SecurityForExchange
{
    /// <summary>How the product sends e-mail, and to which administrator.</summary>
    public interface IEmailSendingSettingsSubset : Enterprise.Configuration.Subsets.EmailSendingSettings.IExchangeWebServicesSettings
    {
        /// <summary>Addresses separated the way EmailHelper.SplitRecipients reads them.</summary>
        string AdministratorEmailAddress { get; set; }
    }
}

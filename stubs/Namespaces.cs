// Placeholders so that every namespace the files import exists until a stand-in type lands in it; remove a line once its namespace holds a type.
namespace Resources.Strings { internal static class NamespacePlaceholder { } }
namespace Enterprise.Licensing.LicensingStatus { internal static class NamespacePlaceholder { } }
namespace Common.Business { internal static class NamespacePlaceholder { } }
namespace Common.Directory { internal static class NamespacePlaceholder { } }
namespace Common.Mailing { internal static class NamespacePlaceholder { } }
namespace Enterprise.Configuration.Subsets.Miscellaneous { internal static class NamespacePlaceholder { } }
namespace Enterprise.Pelnelix.Interfaces.Licensing { internal static class NamespacePlaceholder { } }
namespace Enterprise.Resources.Strings { internal static class NamespacePlaceholder { } }
namespace Enterprise.Scanning.Antispam { internal static class NamespacePlaceholder { } }
namespace Enterprise.Scanning.Antivirus.Definitions { internal static class NamespacePlaceholder { } }
namespace ExchangeWebServicesMailSender { internal static class NamespacePlaceholder { } }

// Stand-in for the namespace Enterprise.Common.Network of the maker's general utility library.
using System.Net;

namespace Enterprise.Common.Network
{
    /// <summary>Builds network credentials from a configured login.</summary>
    public static class NetworkCredentialHelper
    {
        /// <summary>A login "DOMAIN\user" gives user and domain; any other login (for example an address) is the user name.</summary>
        public static NetworkCredential CreateCredential(string login, string password)
        {
            var separator = login?.IndexOf('\\') ?? -1;
            return separator > 0
                ? new NetworkCredential(login.Substring(separator + 1), password, login.Substring(0, separator))
                : new NetworkCredential(login, password);
        }
    }
}

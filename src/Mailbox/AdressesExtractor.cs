/*
 * Removes an "[SMTP:" or "[EX:" wrapper from a raw address string and leaves any other input
 * unchanged.
 */
using System;

namespace BusinessRules.Antivirus.Mailbox
{
    public static class AdressesExtractor
    {
        private const string SmtpAddressPrefix = "[SMTP:";
        private const string ExchangeAddressPrefix = "[EX:";
        private const string AddressSuffix = "]";

        /// <summary>
        /// The prefix test is case-sensitive, and a null argument throws NullReferenceException.
        /// When a prefix matches, Replace removes every "]" in the string, not only a trailing one.
        /// For example, "[EX:x]" becomes "x".
        /// </summary>
        public static string Extract(string rawAddress)
        {
            if (rawAddress.StartsWith(SmtpAddressPrefix))
            {
                return rawAddress.Replace(SmtpAddressPrefix, String.Empty).Replace(AddressSuffix, String.Empty);
            }
            
            if (rawAddress.StartsWith(ExchangeAddressPrefix))
            {
                return rawAddress.Replace(ExchangeAddressPrefix, String.Empty).Replace(AddressSuffix, String.Empty);
            }

            return rawAddress;
        }
    }
}

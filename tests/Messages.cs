namespace BusinessRules.Antivirus.Tests
{
    /// <summary>What the tests put into messages.</summary>
    internal static class Messages
    {
        /// <summary>The EICAR test string, put together here so that no file of the repository holds it whole.</summary>
        public static readonly string Eicar = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-" + "TEST-FILE!$H+H*";
    }
}

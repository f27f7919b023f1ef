// Stand-in for the namespace Enterprise.Configuration.Subsets.Antivirus of an outside library (anti-virus action settings values).
namespace Enterprise.Configuration.Subsets.Antivirus
{
    /// <summary>
    /// What to do with an infected object. The files use several names per action; names for the same
    /// job share one value.
    /// </summary>
    public enum AntivirusAction
    {
        /// <summary>Cure the infected objects (the engine deletes what it cannot cure); the message passes without them.</summary>
        Disinfect = 0,
        Cure = Disinfect,
        Replace = Disinfect,
        DeleteObject = Disinfect,

        /// <summary>Delete the whole message.</summary>
        Delete = 1,
        DeleteMessage = Delete,

        /// <summary>Leave the message as it is and only log.</summary>
        Ignore = 2,
        Skip = Ignore,
        LogOnly = Ignore
    }

    /// <summary>What to do with an object that cannot be scanned (password protected) or a limited message.</summary>
    public enum AntivirusRestrictedAction
    {
        /// <summary>Leave the message as it is.</summary>
        Skip = 0,

        /// <summary>Delete the message (or its content).</summary>
        Delete = 1,
        DeleteMessage = Delete,

        /// <summary>Keep the message and mark it for quarantine.</summary>
        Quarantine = 2
    }
}

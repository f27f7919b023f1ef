/*
 * Describes one scanned object by a name fixed at construction, plus a threat name, type and
 * action that callers set later.
 */
namespace BusinessRules.Antivirus
{
    public sealed class ScannedObjectDescription
    {
        public ScannedObjectDescription(string objectName)
        {
            ObjectName = objectName;
            // Starts as an empty string rather than null.
            ThreatName = string.Empty;
        }

        public string ObjectName { get; private set; }
        public string ThreatName { get; set; }
        public ScannedObjectType ObjectType { get; set; }
        public ScannedObjectAction Action { get; set; }
    }
}

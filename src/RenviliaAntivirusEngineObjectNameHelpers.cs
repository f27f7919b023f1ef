/*
 * Treats an antivirus engine object name as a root object when splitting it into subobject names
 * yields exactly one name.
 */
using System.Linq;
using Enterprise.Scanning.Antivirus;

namespace BusinessRules.Antivirus
{
    public static class RenviliaAntivirusEngineObjectNameHelpers
    {
        public static bool IsRootObjectName(string objectName)
        {
            return AntivirusEngineObjectNameHelpers.GetSubobjectNames(objectName).Count() == 1;
        }
    }
}

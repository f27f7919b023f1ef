/*
 * Turns a null or empty object name into the literal "unnamed" for log messages and returns any
 * other name unchanged.
 */
using Enterprise.Common;

namespace BusinessRules.Antivirus.EwsBackgroundScanning
{
	internal static class EwsHelper
	{
		public static string ToReadableName([NullIsOk] this string objectName)
		{
			if (!string.IsNullOrEmpty(objectName))
			{
				return objectName;
			}

			return "unnamed";
		}
	}
}

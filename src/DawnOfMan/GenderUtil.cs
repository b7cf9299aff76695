/*
 * Returns the string-list entry keyed by "gender_" plus the lower-cased gender name.
 */
using UnityEngine;

namespace DawnOfMan
{
	public static class GenderUtil
	{
		public static string getGenderString(Gender gender)
		{
			return MeldeMex.StringList.get("gender_" + MeldeMex.Util.camelCaseToLowerCase(gender.ToString()));
		}
	}
}

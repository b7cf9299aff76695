/*
 * Builds localized age labels for animals and humans by looking up a string key made of a prefix
 * plus the converted age name.
 */
using MeldeMex;

namespace DawnOfMan
{
	public static class AgeUtil
	{
		public static string getAnimalAgeString(Age age)
		{
			return MeldeMex.StringList.get("animal_age_" + MeldeMex.Util.camelCaseToLowerCase(age.ToString()));
		}

		public static string getHumanAgeString(Age age)
		{
			return MeldeMex.StringList.get("human_age_" + MeldeMex.Util.camelCaseToLowerCase(age.ToString()));
		}
	}	
}

// Stand-in for UnityEngine's SystemLanguage (the members used, at Unity's values).
namespace UnityEngine
{
	public enum SystemLanguage
	{
		English = 10,
		Spanish = 34
	}
}

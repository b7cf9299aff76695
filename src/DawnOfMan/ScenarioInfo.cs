/*
 * Pairs a scenario's resource path with its metadata, both fixed in the constructor with no
 * setters.
 */
namespace DawnOfMan
{
	public class ScenarioInfo
	{
		private string mPath;
		private ScenarioMetadata mMetadata;

		public ScenarioInfo(string path, ScenarioMetadata metadata) {
			mPath = path;
			mMetadata = metadata;
		}

		public string getPath() {
			return mPath;
		}

		public ScenarioMetadata getMetadata() {
			return mMetadata;
		}
	}
}

/*
 * Reads the header fields of a save file through the Deserializer; isValid accepts only version
 * 26, the version Savegame writes, so files with any other version are rejected.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class SavegameMetadata
	{
		public string SettlementName;
		public string ScenarioId;
		public int Version = 0;
		public int Population = 0;
		public Era Era = Era.Paleolithic;
		public SerializableData Screenshot = null;
		public float GameTime = 0;

		public void load(string path)
		{
			Deserializer deserializer = new Deserializer(path, "state");
			deserializer.deserialize(this);
			deserializer.close();
		}

		public bool isValid()
		{
			return Version == 26;
		}
	}
}

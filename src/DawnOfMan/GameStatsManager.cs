/*
 * Keeps running integer totals per GameStat in a two-slot array indexed by the enum's integer
 * value, and serializes that array with the manager.
 */
using MeldeMex;

namespace DawnOfMan {
public class GameStatsManager : TransientSingleton<GameStatsManager>, SelfSerializable {
	private class SaveState {
		/// <summary>
		/// Two slots, so only GameStat values 0 and 1 index it; any other value throws
		/// IndexOutOfRangeException in incrementStat and getStat.
		/// </summary>
		public int[] GameStats = new int[2];
	}
	SaveState mSaveState = new SaveState();

	public void incrementStat(GameStat gameStat, int amount) {
		// A negative amount lowers the total; the array starts at zero for a new manager or takes
		// the values restored by deserialize.
		this.mSaveState.GameStats[(int)gameStat] += amount;
	}

	/// Serializes a GameStatsManager.
	public void serialize(Serializer serializer, SerializerState serializerState) {
		serializer.serialize(mSaveState, serializerState);
	}

	/// Deserializes a GameStatsManager.
	public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
		deserializer.deserialize(mSaveState, deserializerState);
	}

	public int getStat(GameStat gameStat) {
		return mSaveState.GameStats[(int)gameStat];
	}
}
}

/*
 * Defines the rule switches a game mode answers, two modes with fixed answers, and a manager that
 * picks the active mode from a stored mode type. Only the manager's State (mode type and
 * single-save name) is serialized. The current GameMode object is not, so init must run after
 * either initState or deserialize before getCurrentGameMode is used. For single-save modes, init
 * records the save file name once, and a name restored from a save is kept.
 */
using MeldeMex;
using System.IO;

namespace DawnOfMan {
public abstract class GameMode {

	public abstract bool isSingleSave();
	public abstract bool isPauseAllowed();
	public abstract bool hasEraIndependentAttackers();
	public abstract bool hasTechConfirmTexts();
	public abstract SaveType getSaveType();
	public abstract float getRaiderFactor();
	public abstract bool shouldDefendAnimalsInSameHerd();
}

public class GameModeHardcore : GameMode {

	public override bool isSingleSave() {
		return true;
	}

	public override bool isPauseAllowed() {
		return false;
	}

	public override SaveType getSaveType() {
		return SaveType.Hardcore;
	}

	public override bool hasEraIndependentAttackers() {
		return true;
	}

	public override bool hasTechConfirmTexts() {
		return false;
	}

	public override float getRaiderFactor() {
		// Hardcore returns 1.5 here against 1.0 in GameModeNormal.
		return 1.5f;
	}

	public override bool shouldDefendAnimalsInSameHerd() {
		return true;
	}
}

public class GameModeManager : TransientSingleton<GameModeManager>, SelfSerializable {
	/// <summary>
	/// Holds every field that serialize and deserialize write, so anything added here is persisted
	/// with the save.
	/// </summary>
	class State {
		public GameModeType GameModeType;
		public string SingleSaveName = null;
	}
	State mState = new State();

	/// <summary>
	/// Rebuilt by init from mState.GameModeType and never serialized; it stays null until init has
	/// run.
	/// </summary>
	GameMode mCurrentGameMode;

	public void initState(GameModeType gameModeType) {
		mState.GameModeType = gameModeType;
	}

	public void init() {
		// The mode type selects the concrete class; each call builds a new GameMode instance.
		if (mState.GameModeType == GameModeType.Normal) {
			mCurrentGameMode = new GameModeNormal();
		} else if (mState.GameModeType == GameModeType.Hardcore) {
			mCurrentGameMode = new GameModeHardcore();
		}
		// The null check keeps a name already restored by deserialize. Path.GetFileName drops the
		// directory part, so only the file name of the save path is stored.
		if (mState.SingleSaveName == null && mCurrentGameMode.isSingleSave()) {
			mState.SingleSaveName = Path.GetFileName(
				Singleton<SavegameManager>.Instance.getSaveName(mCurrentGameMode.getSaveType()));
		}
	}

	public GameMode getCurrentGameMode() {
		return mCurrentGameMode;
	}

	public GameModeType getGameModeType() {
		return mState.GameModeType;
	}

	public string getSingleSaveName() {
		return mState.SingleSaveName;
	}

	/// Serializes a GameModeManager.
	public void serialize(Serializer serializer, SerializerState serializerState) {
		serializer.serialize(mState, serializerState);
	}

	/// Deserializes a GameModeManager.
	public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
		deserializer.deserialize(mState, deserializerState);
	}
}

public class GameModeNormal : GameMode {

	public override bool isSingleSave() {
		return false;
	}

	public override bool isPauseAllowed() {
		return true;
	}

	public override SaveType getSaveType() {
		return SaveType.Save;
	}

	public override bool hasEraIndependentAttackers() {
		return false;
	}

	public override bool hasTechConfirmTexts() {
		return true;
	}

	public override float getRaiderFactor() {
		return 1.0f;
	}

	public override bool shouldDefendAnimalsInSameHerd() {
		return false;
	}
}
}

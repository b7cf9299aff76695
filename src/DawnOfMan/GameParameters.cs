/*
 * Carries the settings needed to start a game session. The one-argument constructor describes
 * loading a named save: it reads that save's metadata from the saves folder and then the metadata
 * of the scenario it names, which yields the loading screens. The other constructor describes
 * starting a scenario and takes the scenario path, location index, settlement name, game mode and
 * loading screens directly. The getters only return what a constructor stored, and fields a
 * constructor does not set keep their defaults.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class GameParameters : TitleState
    {
        private LaunchMode mLaunchMode;

        private string mSettlementName;

        private string mSavegameName;

        private string mScenarioPath;

        private int mLocationIndex;

        /// <summary>
        /// Count is the starting value. The load constructor never assigns this field, so a loaded
        /// game reports Count from getGameModeType.
        /// </summary>
        private GameModeType mGameModeType = GameModeType.Count;

        private string[] mLoadingScreens;

        public GameParameters(string savegameName)
        {
            mLaunchMode = LaunchMode.LoadGame;
            mSavegameName = savegameName;

            SavegameMetadata savegameMetadata = new SavegameMetadata();
            // The save metadata must be loaded first because it supplies the scenario id that the
            // scenario metadata load needs.
            savegameMetadata.load(GameUtil.getSavesFolder() + "/" + savegameName);

            ScenarioMetadata scenarioMetadata = new ScenarioMetadata();
            scenarioMetadata.load(savegameMetadata.ScenarioId);

            mLoadingScreens = scenarioMetadata.LoadingScreens;
        }

        public GameParameters(string scenarioPath, int locationIndex, string settlementName, GameModeType gameModeType, string[] loadingScreens)
        {
            mLaunchMode = LaunchMode.NewGame;
            // The string Replace swaps every ".scn" for ".sav", so "maps/a.scn" is checked as
            // "maps/a.sav". If that path exists, the launch mode becomes NewSaveScenario instead
            // of NewGame.
            if (Deserializer.pathExists(scenarioPath.Replace(".scn", ".sav")))
            {
                mLaunchMode = LaunchMode.NewSaveScenario;
            }

            mScenarioPath = scenarioPath;
            mLocationIndex = locationIndex;
            mSettlementName = settlementName;
            mGameModeType = gameModeType;

            mLoadingScreens = loadingScreens;
        }

        public LaunchMode getLaunchMode()
        {
            return mLaunchMode;
        }

        public string getSavegameName()
        {
            return mSavegameName;
        }

        public string getScenarioPath()
        {
            return mScenarioPath;
        }

        public GameModeType getGameModeType()
        {
            return mGameModeType;
        }

        public string getSettlementName()
        {
            return mSettlementName;
        }

        public int getLocationIndex()
        {
            return mLocationIndex;
        }

        public string[] getLoadingScreens()
        {
            return mLoadingScreens;
        }
    }
}

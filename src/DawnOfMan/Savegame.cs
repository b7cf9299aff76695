/*
 * Holds one save file's content: header fields, the game state object and a screenshot that
 * SavegameManager adds just before writing. Version 26 matches SavegameMetadata.isValid.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class Savegame
	{
		public int Version = 26;
		public string ScenarioId;
		public int Population;
		public string SettlementName;
		public Era Era;
		public double GameTime;
		public object State;
		public SerializableData Screenshot;

		public Savegame(object state, string scenarioId = null, string settlementName = null, int population = 0, Era era = Era.Paleolithic, double gameTime = 0)
		{
			ScenarioId = scenarioId;
			SettlementName = settlementName;
			Population = population;
			Era = era;
			State = state;
			GameTime = gameTime;
		}
	}
}

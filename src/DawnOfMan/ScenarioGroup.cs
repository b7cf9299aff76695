/*
 * Holds a group id and an ordered list of scenarios added one at a time; getScenario indexes that
 * list, so valid indices run from zero to getScenarioCount() minus one.
 */
using System.Collections.Generic;

namespace DawnOfMan
{
	public class ScenarioGroup
	{
		private string mGroupId;
		private List<ScenarioInfo> mScenarios = new List<ScenarioInfo>();

		public ScenarioGroup(string id) {
			mGroupId = id;
		}

		public string getGroupId() {
			return mGroupId;
		}

		public void addScenario(ScenarioInfo scenario) {
			mScenarios.Add(scenario);
		}

		public int getScenarioCount() {
			return mScenarios.Count;
		}

		public ScenarioInfo getScenario(int i) {
			return mScenarios[i];
		}
	}
}

/*
 * Holds AI rules in priority order and runs them first to last on a being, stopping at the first
 * whose run returns true; if that rule disallows tasks, the being is cast to Human and its task
 * cleared. Each run is timed as a whole and profiled per rule.
 */
namespace DawnOfMan
{
	using System.Collections.Generic;
	using UnityEngine.Profiling;
	using MeldeMex;

	public class AiRuleList
	{
		private Dictionary<string, AiRule>		mRuleDictionary;
		private List<AiRule>					mRuleList;
		private PerformanceTimer				mTimer;

		public							AiRuleList(string name)
		{
			// LOG performance
			mTimer = new PerformanceTimer("Run AI Rules " + name);
		}

		public void						run(Being being)
		{
			if (mRuleList != null)
			{
				// LOG performance
				mTimer.startSample();

				int				count = mRuleList.Count;

				for (int i = 0; i < count; i++)
				{
					AiRule		rule = mRuleList[i];

					// LOG profiling
					Profiler.BeginSample(rule.GetType().Name);

					bool		success = rule.run(being);

					// LOG profiling
					Profiler.EndSample();

					if (success)
					{
						if (!rule.areTasksAllowed())
						{
							Human	human = (Human)being;

							human.clearTask();
						}
						break;
					}
				}

				// LOG performance
				mTimer.stopSample();
			}
		}

		public void						add(AiRule rule)
		{
			// Dictionary and list are created together on the first add; until then run does
			// nothing.
			if (mRuleDictionary == null)
			{
				mRuleDictionary		= new Dictionary<string, AiRule>();
				mRuleList			= new List<AiRule>();
			}

			// Dictionary.Add throws on a duplicate id, so two rules with the same getId cannot
			// share a list.
			mRuleDictionary.Add(rule.getId(), rule);
			mRuleList.Add(rule);
		}

		public AiRule					getRule(string id)
		{
			return	mRuleDictionary[id];
		}

		public AiRule					findRule<T>()
		{
			int			count = mRuleList.Count;

			for (int j = 0; j < count; j++)
			{
				if (mRuleList[j] is T)
				{
					return	mRuleList[j];
				}
			}

			return	null;
		}
	}
}

/*
 * Loads the achievement definitions at init, registering the logical condition types on the
 * deserializer first so conditions can be read, then checks one achievement per tick in turn. An
 * achievement is evaluated only while the game API still reports it locked, and it is unlocked
 * there when its evaluation passes.
 */
namespace DawnOfMan
{
	using MeldeMex;

	public class AchievementManager : Singleton<AchievementManager>
	{
		private class State
		{
			public Achievement[]	Achievements = null;
		}

		private State			mState = new State();
		private int				mNextAchievementToCheck = 0;

		public				AchievementManager()
		{
		}

		public void			init()
		{
			Deserializer			deserializer = new Deserializer("Main/Achievements/achievement_definitions");
			LogicalCondition.addAllToDeserializer(deserializer);
			deserializer.deserialize(mState);
		}

		public void			tick()
		{
			if (mState.Achievements != null)
			{
				Achievement		achievement = mState.Achievements[mNextAchievementToCheck];
				GameApi			gameApi = GameApi.Instance;

				if (!gameApi.isAchievementUnlocked(achievement.getId()))
				{
					if (achievement.evaluate())
					{
						gameApi.unlockAchievement(achievement.getId());
					}
				}
				// Round robin: with 3 achievements the index runs 0, 1, 2, 0.
				mNextAchievementToCheck = (mNextAchievementToCheck + 1) % mState.Achievements.Length;
			}
		}

		public int			getAchievementCount()
		{
			if (mState.Achievements != null)
			{
				return	mState.Achievements.Length;
			}
			return 0;
		}

		public Achievement	getAchievement(int i)
		{
			return	mState.Achievements[i];
		}
	}
}

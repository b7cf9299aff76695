/*
 * Task that hunts an animal, possibly with several performers. createState starts a ranged attack
 * and marks the hunt as attacked. Each update moves the marker and task position to the animal,
 * and fails the hunt if the animal strays too far from where it was targeted. isDone stops the
 * hunt when the animal is gone or dead, when no performer is fit enough, or, after an attack, when
 * no performer with a hunting tool is close enough. onDone and onHuntFailed post a failure message
 * in the message log.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using MeldeMex;

	public class TaskHunt : TaskEntity
	{
		/// <summary>
		/// These limit how far the animal may move from its initial position. The squared forms are
		/// compared against sqrMagnitude, so no square root is needed.
		/// </summary>
		private const float MaxHuntingDistance = 300.0f;
		private const float MaxHuntingDistanceInjured = 450.0f;
		private const float SqrMaxHuntingDistance = MaxHuntingDistance * MaxHuntingDistance;
		private const float SqrMaxHuntingDistanceInjured = MaxHuntingDistanceInjured * MaxHuntingDistanceInjured;

		private TaskHuntSaveState mHuntSaveState = new TaskHuntSaveState();
		public TaskHunt() => mEntitySaveState.DerivedState = mHuntSaveState;

		public override void init()
		{
			base.init();

			updateMarker();
		}

		public override BeingState createState()
		{
			BeingState state = BeingStateAttackingRanged.create(getAnimal());
			// Attacked is set as soon as the attacking state is created, and it switches on the
			// tool-range check in isDone.
			mHuntSaveState.Attacked = true;
			return state;
		}

		public override bool update(float realTime, float gameTime)
		{
			base.update(realTime, gameTime);

			Animal animal = getAnimal();
			if (animal != null)
			{
				Vector3 animalPosition = animal.getPosition();
				float sqrDistance = (animalPosition - mEntitySaveState.InitialEntityPosition).sqrMagnitude;
				// Health below 0.5 widens the limit. For example, an animal 400 units from its
				// start stays within the injured limit (160000 < 202500) but exceeds the healthy
				// one (160000 > 90000), which fails the hunt.
				float maxDistance = animal.getHealth().getValue() < 0.5f ? SqrMaxHuntingDistanceInjured : SqrMaxHuntingDistance;

				if (sqrDistance > maxDistance)
				{
					onHuntFailed();
					return false;
				}

				updateMarker();
				// The task position follows the animal on each update, while the distance check
				// keeps measuring from the fixed initial entity position.
				mTaskSaveState.Position = animalPosition;
				return true;
			}
			return false;
		}

		private void updateMarker()
		{
			Animal animal = getAnimal();
			if (animal != null)
			{
				mObject.transform.position = animal.getSignPosition();
			}
		}

		public override int getMaxDirectPerformers()
		{
			// No limit.
			return int.MaxValue;
		}

		public override ResourceAttribute getAttribute()
		{
			return ResourceAttribute.Hunting;
		}

		public override ResourceAttribute getSecondaryAttribute()
		{
			// The Fighting attribute applies only to direct hunts. Count means none.
			return isDirect() ? ResourceAttribute.Fighting : ResourceAttribute.Count;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Hunt);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Hunt);
		}

		public override float getActionDistance()
		{
			return GameplayConstants.HuntSprintDistance;
		}

		public override bool isDone()
		{
			Animal animal = getAnimal();
			if (animal == null || animal.isDead())
				return true;

			if (animal != null)
			{
				// Check performers
				int performerCount = mTaskSaveState.Performers.Count;
				// A performer qualifies with stamina above 0.05, hydration above 0.25 and health
				// above 0.25. Null entries are skipped, and an empty performer list ends the task.
				bool anyPerformerQualified = false;
				for (int i = 0; i < performerCount; i++)
				{
					Human performer = mTaskSaveState.Performers[i];
					if (performer != null)
						if (performer.getStamina().getValue() > 0.05f
							&& performer.getHydration().getValue() > 0.25f
							&& performer.getHealth().getValue() > 0.25f)
							anyPerformerQualified = true;
				}

				if (!anyPerformerQualified)
					return true;

				// Check for failure
				if (mHuntSaveState.Attacked)
				{
					bool anyPerformerCloseToAnimal = false;
					for (int i = 0; i < performerCount; i++)
					{
						Human performer = mTaskSaveState.Performers[i];
						if (performer == null)
							continue;
						float distance = Vector3.Distance(animal.getPosition(), performer.getPosition());
						ResourceType toolType = performer.findToolType(ResourceAttribute.Hunting);
						if (toolType != null)
						{
							// For example, a tool with a hunting range of 10 keeps the hunt going
							// while a performer is within 30 units of the animal. Performers
							// without a hunting tool never count as close.
							const float toolRangeMultiplier = 3.0f;
							if (distance < toolType.getRange(ResourceAttribute.Hunting) * toolRangeMultiplier)
								anyPerformerCloseToAnimal = true;
						}
					}
					if (!anyPerformerCloseToAnimal)
						return true;
				}
			}
			return false;
		}

		public override void onDone()
		{
			base.onDone();

			// Hunt failed
			Animal animal = getAnimal();
			// If the animal is still present and not at minimum health when the task ends, the
			// hunt is reported as failed.
			if (animal != null && !animal.getHealth().isMin())
				onHuntFailed();
		}

		private void onHuntFailed()
		{
			// The failure message is logged only in the Paleolithic era.
			if (KnowledgeManager.CurrentInstance.getEra() <= Era.Paleolithic)
			{
				Animal animal = getAnimal();
				if (animal != null)
					MessageLog.CurrentInstance.add(StringList.get("message_hunt_fail", animal.getName()), GlobalResources.getContextIcon(ContextActionType.Hunt), animal.getIcon(), animal, MessageFlags.Negative | MessageFlags.Condensable);
			}
		}

		private Animal getAnimal()
		{
			return (Animal)mEntitySaveState.Entity.Value;
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.All;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Hunt;
		}

		public override bool requiresMeetup()
		{
			// A meetup is needed only when more than one performer is assigned.
			return mTaskSaveState.Performers.Count > 1;
		}

		public override MoveFlags getMoveFlags()
		{
			return MoveFlags.Sprint | MoveFlags.Sneak | MoveFlags.AbortWhenDehydrated;
		}

		public override bool isJoinable()
		{
			return true;
		}

		public override int getMaxPerformers()
		{
			return mHuntSaveState.MaxPerformers;
		}

		public void setMaxPerformers(int maxPerformers)
		{
			mHuntSaveState.MaxPerformers = maxPerformers;
		}

		private class TaskHuntSaveState
		{
			public bool Attacked = false;

			/// <summary>
			/// By default at most three performers can join; setMaxPerformers changes this, while
			/// getMaxDirectPerformers stays unlimited.
			/// </summary>
			public int MaxPerformers = 3;
		};
	}
}

/*
 * Sends humans to sprint after a live animal and tame it, with the task's position and sign
 * following the animal. The task is done once the animal's health reaches its minimum.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TaskCapture : TaskEntity
	{
		public TaskCapture() : base()
		{ }

		/// <summary>
		/// Once the animal is dead or gone, performers are given an idle state instead of taming.
		/// </summary>
		public override BeingState createState()
		{
			Animal animal = getAnimal();
			if (animal != null && animal.isAlive())
			{
				return BeingStateTaming.create(getAnimal());
			}
			return BeingStateIdle.create();
		}

		/// <summary>
		/// The task ends as soon as the animal reference becomes null.
		/// </summary>
		public override bool update(float realTime, float gameTime)
		{
			base.update(realTime, gameTime);
			Animal animal = getAnimal();
			if (animal != null)
			{
				mTaskSaveState.Position = animal.getPosition();
				mObject.transform.position = animal.getSignPosition();
				return true;
			}
			return false;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Capture);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Capture);
		}

		public override float getActionDistance()
		{
			return 40.0f;
		}

		public override bool isDone()
		{
			return getAnimal().getHealth().isMin();
		}

		private Animal getAnimal()
		{
			return (Animal)mEntitySaveState.Entity.Value;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Tame;
		}

		public override MoveFlags getMoveFlags()
		{
			return MoveFlags.Sprint | MoveFlags.AbortWhenDehydrated;
		}

		/// <summary>
		/// Performers stop when the two bodies are 0.5 apart: an animal half-size of 1.2 and a
		/// human half-size of 0.4 give 2.1.
		/// </summary>
		public override float getTargetDistance(Human human)
		{
			return getAnimal().getMaxHalfSize() + human.getMaxHalfSize() + 0.5f;
		}
	}
}

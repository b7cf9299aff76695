/*
 * Sends humans to cut up an animal taken from the entity save state, and keeps the task's position
 * and sign attached to that animal. The task carries on while the animal stays active. It is done
 * once the animal is dead and has no extractable resources left. Larger animals allow more
 * performers.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TaskButcher : TaskEntity
	{
		/// <summary>
		/// Number of byproduct units that justify one extra performer.
		/// </summary>
		const int ResorucesForAdditionalPerformer = 10;

		public TaskButcher() : base()
		{ }

		public override BeingState createState()
		{
			return BeingStateButchering.create(getAnimal());
		}

		public override void init()
		{
			base.init();
			updateMarker();
		}

		/// <summary>
		/// Whether the task carries on depends only on the animal being present and active; the
		/// marker is moved every update while it is.
		/// </summary>
		public override bool update(float realTime, float gameTime)
		{
			base.update(realTime, gameTime);
			Animal animal = getAnimal();
			if (animal != null && animal.isActive())
			{
				updateMarker();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates both the saved task position and the visible sign object; the animal must not be
		/// null.
		/// </summary>
		private void updateMarker()
		{
			Animal animal = getAnimal();
			mTaskSaveState.Position = animal.getPosition();
			mObject.transform.position = animal.getSignPosition();
		}

		public override ResourceAttribute getAttribute()
		{
			return ResourceAttribute.Butchering;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Butcher);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Butcher);
		}

		public override bool isDone()
		{
			Animal animal = getAnimal();
			// A null resource list and an empty one both count as fully butchered.
			return animal.isDead() && (animal.getExtractableResources() == null || animal.getExtractableResources().getEntryCount() == 0);
		}

		private Animal getAnimal()
		{
			return (Animal)mEntitySaveState.Entity.Value;
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.All;
		}

		public override int getMaxPerformers()
		{
			Animal animal = getAnimal();
			if (animal != null)
			{
				// Integer division: an animal type with 25 byproduct units allows 1 + 25 / 10 = 3
				// performers.
				return 1 + animal.getAnimalType().getByproducts().calculateTotalCount() / ResorucesForAdditionalPerformer;
			}
			return 1;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.Butcher;
		}

		public override int getMaxDirectPerformers()
		{
			return int.MaxValue;
		}

		/// <summary>
		/// Finalizing by transport is only allowed when the target's nearest active navigation node
		/// exists and is not a water node.
		/// </summary>
		public override bool canFinalizeWithTransport()
		{
			PhysicalEntity entity = getTargetEntity();
			if (entity != null)
			{
				NavigationNode node = entity.getNearestActiveNode();
				if (node != null && !node.hasAnyFlag(NodeFlags.Water))
				{
					return true;
				}
			}
			return false;
		}

		public override bool isJoinable()
		{
			return true;
		}
	}
}

/*
 * Picks hunting targets: among living neutral-team animals that are not airborne, not domestic and
 * at most low danger, the one nearest the position inside the radius that no task already targets
 * gets a new TaskHunt. The radius overrides allow areas of 25 to 60, defaulting to 35.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	///Finds wild, non-Air animals.
	/// </summary>
	public class WorkAreaTypeHunt : WorkAreaType
	{
		/// <summary>
		/// Scratch list reused by every createTask call and cleared at its start, so its contents
		/// only mean anything during that call.
		/// </summary>
		List<Animal> mValidAnimals = new List<Animal>();

		public WorkAreaTypeHunt(string id) :
			base(id, typeof(TaskHunt), new string[] { "raw_meat", "raw_skin", "bone" }, null)
		{
		}

		public override Task createTask(Vector3 position, float radius, out bool exhausted)
		{
			exhausted = false;
			List<Entity> animals = TransientSingleton<EntityManager>.CurrentInstance.getTeamEntities(Team.Neutral).getTypeEntities<Animal>();
			mValidAnimals.Clear();
			// Comparing squared distances avoids a square root; with radius 35 the bound is 1225,
			// so an animal 30 away (900) counts and one exactly 35 away does not.
			float radiusSquared = radius * radius;
			if (animals != null)
			{
				int count = animals.Count;
				for (int i = 0; i < count; ++i)
				{
					Animal animal = (Animal)animals[i];
					if ((animal.getPosition() - position).sqrMagnitude < radiusSquared)
					{
						if (isValidPrey(animal))
						{
							mValidAnimals.Add(animal);
						}
					}
				}
				EntityComparer comparer = new EntityComparer(position);
				mValidAnimals.Sort(new Comparison<Animal>(comparer.distance));
				for (int i = 0; i < mValidAnimals.Count; ++i)
				{
					if (!TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting(mValidAnimals[i]))
					{
						return TransientSingleton<TaskManager>.CurrentInstance.createEntityTask<TaskHunt>(mValidAnimals[i]);
					}
				}
			}
			return null;
		}

		bool isValidPrey(Animal animal)
		{
			if (animal.getEnvironmentType() == EnvironmentType.Air)
			{
				return false;
			}
			return animal.getDangerLevel() <= DangerLevel.Low && animal.isAlive() && !animal.getAnimalType().hasAnyFlag(EntityFlags.Domestic);
		}

		public override float getMinRadius()
		{
			return 25;
		}

		public override float getMaxRadius()
		{
			return 60;
		}

		public override float getDefaultRadius()
		{
			return 35;
		}
	}
}

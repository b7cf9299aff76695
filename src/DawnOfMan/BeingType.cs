/*
 * Holds the configuration shared by every kind of being: movement, stamina, age thresholds,
 * reproduction, combat timing and butcher byproducts, all deserialized from the being's data file.
 * load must run before any getter. It validates the age thresholds and fills in default
 * byproducts. getAge turns a numeric age into Young, Adult or Old using those thresholds.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// Configuration for any kind of being.
	/// </summary>
	public abstract class BeingType : PhysicalEntityType
	{
		private State mState = new State();

		public BeingType() {}
	
		/// <summary>
		/// Loading order matters. base.load reads the generic entity data, and then the same file
		/// fills this class's State, so subclasses such as AnimalType call this before adding their
		/// own values.
		/// </summary>
		public override void load(string path)
		{
			base.load(path);

			MeldeMex.Deserializer.deserializePath(path, mState);

			// Adult age must be strictly below old age, otherwise getAge could never return Adult.
			// For example, adult 40 and old 40 throws. DeathYearsOld is not checked here.
			if (mState.AdultYearsOld >= mState.OldYearsOld)
			{
				throw new System.Exception("Being: " + this + ", has old age less or equals adult age, adult: " + mState.AdultYearsOld + " - old: " + mState.OldYearsOld);
			}

			// Beings whose file omits Byproducts yield 5 raw meat, 3 raw skin and 1 bone.
			if (mState.Byproducts == null)
			{
				mState.Byproducts = new EntityAmounts(new EntityAmount("raw_meat", 5), new EntityAmount("raw_skin", 3), new EntityAmount("bone", 1));
			}
		}

		public float getMoveSpeed()
		{
			return mState.MoveSpeed;
		}

		public float getSprintSpeed()
		{
			return mState.SprintSpeed;
		}

		public float getStaminaTime()
		{
			return mState.StaminaTime;
		}

		public EntityAmounts getByproducts()
		{
			return mState.Byproducts;
		}

		public int getAdultYearsOld()
		{
			return mState.AdultYearsOld;
		}

		public int getOldYearsOld()
		{
			return mState.OldYearsOld;
		}

		public int getDeathYearsOld()
		{
			return mState.DeathYearsOld;
		}

		public float getPregnancyChance()
		{
			return mState.PregnancyChance;
		}

		public TimeValue getGestationTime()
		{
			return mState.GestationTime;
		}

		public float getOldDeathChance()
		{
			return mState.OldDeathChance;
		}

		public float getDodgeChance()
		{
			return mState.DodgeChance;
		}

		public override SelectionMode getSelectionMode()
		{
			return SelectionMode.Simple;
		}

		/// <summary>
		/// Subclasses override these timers. AnimalType, for example, shortens nutrition for
		/// herbivores and scales it by a factor.
		/// </summary>
		public virtual float getNutritionDecayTime()
		{
			return 1800f;
		}

		public virtual float getHydrationDecayTime()
		{
			return 1500f;
		}

		public int getMinOffspring()
		{
			return mState.MinOffspring;
		}

		public int getMaxOffspring()
		{
			return mState.MaxOffspring;
		}

		public float getAttackPeriod()
		{
			return mState.AttackPeriod;
		}

		public float getAttackHitTime()
		{
			return mState.AttackHitTime;
		}

		public int getFemaleRatio()
		{
			return mState.FemaleRatio;
		}

		/// <summary>
		/// Beings flagged with LargeBloodParticles get the larger blood spray when hit.
		/// </summary>
		public override GameObject getImpactParticles()
		{
			if (hasAnyFlag(EntityFlags.LargeBloodParticles))
			{
				return GlobalResources.getParticles(GlobalParticles.BloodSprayLarge);
			}

			return GlobalResources.getParticles(GlobalParticles.BloodSpray);
		}

		public float getKnockBackChance()
		{
			return mState.KnockBackChance;
		}

		/// <summary>
		/// With the defaults 16 and 40, age 15 is Young, 16 and 40 are both Adult, and 41 is Old.
		/// Both boundaries therefore count as Adult.
		/// </summary>
		public Age getAge(int yearsOld)
		{
			if (yearsOld < mState.AdultYearsOld)
			{
				return Age.Young;
			}
			else if (yearsOld > mState.OldYearsOld)
			{
				return Age.Old;
			}

			return Age.Adult;
		}

		private class State
		{
			public EntityAmounts Byproducts;
			public float MoveSpeed = 1;
			public float SprintSpeed = 4;
			public float StaminaTime = 60;
            
			public float DodgeChance = 0;

			public int AdultYearsOld = 16;
			public int OldYearsOld = 40;
			public int DeathYearsOld = 65;

			public float PregnancyChance = 0.75f;
			/// <summary>
			/// TimeValue stores this in seconds, so half a game year is 0.5 × 4800 = 2400.
			/// </summary>
			public TimeValue GestationTime = new TimeValue(0.5f, TimeUnit.GameYear);

			public float OldDeathChance = 0.333f;

			public int MinOffspring = 1;
			public int MaxOffspring = 1;

			public float AttackPeriod = 1.5f;
			public float AttackHitTime = 1.0f;

			public int FemaleRatio = 1;
			public float KnockBackChance = 0f;
		}
	}
}

/*
 * Schedules attacks on the settlement and tracks combat tension. Raid parameters are kept per era
 * in a serialized state. tick counts down to the next attack, and launchAttack sizes it. The
 * attack is either a group of armed raiders from a map edge or one nearby lone animal. onDanger
 * raises or refreshes a tension level that switches the music and the game speed, and tick lets
 * that tension expire back to regular music. initState fills every era slot with defaults, which
 * setRaidParameters can then replace.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class AttackManager : TransientSingleton<AttackManager>, SelfSerializable
	{	
		/// <summary>
		/// Everything here is saved with the game; mFirstTick is not, so each new instance replays
		/// the tension music once on its first tick.
		/// </summary>
		private State mState = new State();
		private const float TensionTime = 15.0f;
		/// <summary>
		/// Sentinel meaning no attack is scheduled yet; tick replaces it with a grace period plus a
		/// random attack time.
		/// </summary>
		private const float InvalidTime = float.MaxValue;
		private bool mFirstTick = true;
		
		public AttackManager()
		{
		}

		public void init()
		{
		}

		public void initState()
		{
			for (int i = 0; i < mState.RaidParameters.Length; ++i)
			{
				mState.RaidParameters[i] = new RaidParameters();
			}
		}
		
		public override void destroy()
		{
			base.destroy();
		}

		public void tick(float timeStep)
		{
			// After a save is loaded in a tense state, the music is restored here once, because
			// the deserialized state does not play it.
			if (mFirstTick)
			{
				if (mState.CombatState != CombatState.None)
				{
					playTensionMusic(mState.CombatState == CombatState.ExtremeTension);
				}

				mFirstTick = false;
			}
			
			var raidParameters = getCurrentRaidParameters();
			if (raidParameters != null)
			{
				// While no parameters exist for the current era, the countdown neither starts nor
				// advances.
				if (mState.NextAttack != InvalidTime)
				{
					mState.NextAttack -= timeStep;
					if (mState.NextAttack <= 0.0f)
					{
						launchAttack();
						// Later attacks are spaced by a random interval only, without the grace
						// period.
						mState.NextAttack = raidParameters.getRandomAttackTime();
					}
				}
				else
				{
					// The first schedule adds the grace period, e.g. 300 + 120 = 420 seconds until
					// the first attack.
					mState.NextAttack = raidParameters.getGracePeriod() + raidParameters.getRandomAttackTime();
				} 
			}

			if ((mState.TensionTimeLeft > 0.0f))
			{
				// Extreme tension only counts down once no raiders are alive; ordinary tension
				// counts down every tick.
				if (mState.CombatState == CombatState.Tension || EntityManager.CurrentInstance.getAliveRaiderCount() == 0)
				{
					mState.TensionTimeLeft -= timeStep;
					if (mState.TensionTimeLeft <= 0.0f)
					{
						mState.TensionTimeLeft = 0.0f;
						mState.CombatState = CombatState.None;
						playRegularMusic();
					}
				}
			}
		}

		public void launchAttack()
		{
			var raidParameters = getCurrentRaidParameters();
			// A minimum of zero disables attacks for this era.
			if (raidParameters != null && raidParameters.getMin() > 0)
			{
				var count = Singleton<RandomGenerator>.Instance.range(raidParameters.getMin(), raidParameters.getMax() + 1);
				var extraRaiderPerPopulation = raidParameters.getExtraRaiderPerPopulation();
				// The draw is scaled by the game mode, and residents then add raiders by integer
				// division: a draw of 4 with factor 1.5 rounds to 6, and 25 residents with one
				// extra per 10 add 2, giving 8.
				count = Mathf.RoundToInt(count * GameModeManager.CurrentInstance.getCurrentGameMode().getRaiderFactor());

				if (extraRaiderPerPopulation > 0)
				{
					count += EntityManager.CurrentInstance.getAliveResidentCount() / extraRaiderPerPopulation;
				}
			
				// The count only matters for human attackers; an animal attack always marks a
				// single animal.
				var attackerType = raidParameters.getRandomEntityType();
				if (attackerType is HumanType)
				{
					launchRaiderAttack(count);
				}
				else
				{
					launchAnimalAttack((AnimalType) attackerType);
				}
			}
		}

		public void launchAnimalAttack(AnimalType animalType)
		{
			var entityManager = EntityManager.CurrentInstance;
			// The first structure found serves as the settlement centre.
			var settlement = entityManager.getFirstEntity<Structure>();
			if (settlement != null)
			{
				Vector3 settlementCenter = settlement.getPosition();
				var animal = entityManager.findClosestLoneAnimal(animalType, settlementCenter);
				if (animal != null)
				{
					animal.setStatusFlag(StatusFlags.AttackingSettlement);
				}
			}
		}
		
		public void launchRaiderAttack(int raiderCount)
		{
			var etm = EntityTypeManager.CurrentInstance;
			var em = EntityManager.CurrentInstance;
			
			var raiderType = etm.findAnyOfType<HumanType>();
			var generatorPosition = SettlementManager.generateRandomEdgePosition();
			var random = Singleton<RandomGenerator>.Instance;
			var era = KnowledgeManager.CurrentInstance.getEra();
			// Above a temperature of 15 the warm resources are matched by BestWarmth, otherwise by
			// Warmth.
			var weaponAttributeType = SeasonManager.CurrentInstance.getTemperature() > 15 ? ResourceAttributeType.BestWarmth : ResourceAttributeType.Warmth;

			var warmResourceTypes = etm.findEraWithAttribute(era, ResourceAttribute.Warmth, (int) weaponAttributeType);

			// The weapon pool is every current-era type whose primary attribute is Fighting,
			// followed by those whose primary attribute is Hunting.
			var weaponResourceTypes = etm.findEraWithPrimaryAttribute(era, ResourceAttribute.Fighting);
			var moreWeaponResourceTypes = etm.findEraWithPrimaryAttribute(era, ResourceAttribute.Hunting);
			weaponResourceTypes.AddRange(moreWeaponResourceTypes);
			for (int i = 0; i < raiderCount; ++i)
			{
				// All raiders spawn around one edge point, scattered by a flat random offset of 2.
				var parameters = new EntityParameters(generatorPosition + Singleton<RandomGenerator>.Instance.rangeFlatVector(2.0f), new Quaternion(),
					Age.Adult, Gender.Count, StringList.get("raider"));
				var raider = em.createEntityOnFloor<Raider>(raiderType, parameters);
			
				var weaponResource = em.createEntity<Resource>(weaponResourceTypes[random.range(0, weaponResourceTypes.Count)], 
					new EntityParameters(generatorPosition, new Quaternion(), Age.Count, Gender.Count, null));
				// The weapon is made indestructible; the warm resource is not.
				weaponResource.setIndestructible(true);
				raider.storeItem(weaponResource);
				
				var warmResource = em.createEntity<Resource>(warmResourceTypes[random.range(0, warmResourceTypes.Count)], 
					new EntityParameters(generatorPosition, new Quaternion(), Age.Count, Gender.Count, null));
				raider.storeItem(warmResource);
				
				// Reactivation and the tool prop come only after both items are stored on the
				// raider.
				raider.rectivate();
				raider.setAutoToolProp();
			}
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mState, deserializerState);
		}

		public void onDanger(Being attacker = null)
		{
			// Human attackers, raiders included, mean extreme tension; anything else, or no
			// attacker, means ordinary tension.
			CombatState combatState = attacker is Human ? CombatState.ExtremeTension : CombatState.Tension;
			// A level not above the current one just restarts the 15-second timer, so repeated
			// hits keep tension alive without new messages or music restarts.
			if (combatState <= mState.CombatState)
			{
				mState.TensionTimeLeft = TensionTime;
			}
			else
			{
				startTension(combatState);
				// Messages are posted only when tension escalates, and only for raiders or
				// animals.
				if (attacker != null)
				{
					Raider raider = attacker as Raider;
					if (raider != null)
					{
						MessageLog.CurrentInstance.add(StringList.get("message_raider_attack"), raider.getIcon(), null,
							raider, MessageFlags.Warning | MessageFlags.Unique);
					}

					Animal animal = attacker as Animal;
					if (animal != null)
					{
						MessageLog.CurrentInstance.add(StringList.get("message_animal_attack", animal.getName()), animal.getIcon(), null,
							animal, MessageFlags.Warning | MessageFlags.Unique);
					}
				}
			}
		}

		public bool isInTension()
		{
			return mState.CombatState != CombatState.None;
		}

		private void startTension(CombatState combatState)
		{
			// Ordinary tension after the Classical era changes nothing here, so onDanger leaves
			// the combat state as it was.
			var isExtreme = combatState == CombatState.ExtremeTension;
			
			// Any attacker starts tension in every era up to the Classical, the last.
			if (isExtreme || KnowledgeManager.CurrentInstance.getEra() <= Era.Classical)
			{
				mState.TensionTimeLeft = TensionTime;
				mState.CombatState = combatState;
	
				TimeManager.CurrentInstance.setNormalSpeed();

				playTensionMusic(isExtreme);
			}
		}

		private void playTensionMusic(bool extreme)
		{
			var musicPlayer = Singleton<MusicPlayer>.Instance;
			musicPlayer.stop();
			musicPlayer.play(extreme ? AudioListGameMusic.ExtremeTensionPlaylist : AudioListGameMusic.TensionPlaylist);
		}
		
		private void playRegularMusic()
		{
			var musicPlayer = Singleton<MusicPlayer>.Instance;
			musicPlayer.stop();
			musicPlayer.play(AudioListGameMusic.GamePlaylist, AudioList<AudioListGameMusic>.Instance.SilenceTime, AudioList<AudioListGameMusic>.Instance.InitialSilenceTime);
		}

		public void setRaidParameters(Era era, TimeValue hardcoreMinTimer, EntityTypeRef<PhysicalEntityType>[] entityTypes,
			int min, int max, int extraRaiderPerPopulation, TimeValue gracePeriod, TimeValue period, TimeValue variance)
		{
			// Each era owns one slot, indexed by its enum value; calling again for the same era
			// replaces it.
			var eraInt = (int) era;
			mState.RaidParameters[eraInt] = new RaidParameters(entityTypes, hardcoreMinTimer, min, max, extraRaiderPerPopulation, gracePeriod, period, variance);
		}

		public RaidParameters getCurrentRaidParameters()
		{
			var era = KnowledgeManager.CurrentInstance.getEra();
			var param = mState.RaidParameters[(int) era];
			
			// Modes with era-independent attackers look one era ahead: once elapsed game time
			// passes the next era's hardcore timer, that era's raids apply before the era is
			// reached.
			if (GameModeManager.CurrentInstance.getCurrentGameMode().hasEraIndependentAttackers())
			{
				if (era < Era.Count - 1)
				{
					var nextParam = mState.RaidParameters[(int) era + 1];
					if (EventManager.CurrentInstance.getGameTimeElapsed() > nextParam.getHardcoreTimer().Value)
					{
						return nextParam;
					}
				}
			}
			
			return param;
		}

		class State
		{
			public float NextAttack = InvalidTime;
			public float TensionTimeLeft = 0.0f;
			/// <summary>
			/// One slot per era, sized by Era.Count.
			/// </summary>
			public RaidParameters[] RaidParameters = new RaidParameters[((int) Era.Count)];
			public CombatState CombatState = CombatState.None;
		}
	}
}

/*
 * Keeps the player's knowledge points, current era and a running count per entity type, all held
 * in one SaveState object that serialize and deserialize pass whole to the serializer. Game event
 * handlers add to a type's count through addEntityKnown. They then award points through
 * addKnowledge only when the new total lands exactly on a value in one of the threshold tables.
 * The population handlers award only when a new record is also a table value. addKnowledge logs a
 * message and raises the total, unlockTech spends points, and era techs advance the era through
 * unlockEra.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
	public class KnowledgeManager : TransientSingleton<KnowledgeManager>, SelfSerializable
	{
		/// <summary>
		/// Points that onMilestoneUnlocked adds, and only while locked techs remain.
		/// </summary>
		private const int MilestoneKnowledge = 2;
		/// <summary>
		/// Points for a raider kill whose running total is in RaiderCounts.
		/// </summary>
		public const int RaiderKilledKnowledge = 2;
		/// <summary>
		/// Points for a new resident record that is in PopulationCounts.
		/// </summary>
		public const int ResidentKnowledge = 3;
		/// <summary>
		/// Points for a new animal population record that is in AnimalPopulationCounts.
		/// </summary>
		public const int ResidentAnimalKnowledge = 1;
		/// <summary>
		/// Per-game progress lives here rather than in fields of the manager, so the serializer
		/// receives it as one object.
		/// </summary>
		private class SaveState
		{
			public int KnowledgeAmount = 0;
			public Era Era = Era.Paleolithic;
			/// <summary>
			/// One running total per entity type: structure, raider human, animal or resource type.
			/// isEntityKnown treats any type with an entry here as known.
			/// </summary>
			public EntityAmounts KnownEntitities = new EntityAmounts();
			/// <summary>
			/// Highest resident count seen so far. Falling to 12 and climbing back to 15 earns
			/// nothing a second time, because 15 is no longer above the record.
			/// </summary>
			public int MaxPopulation = 0;
			public int MaxAnimalPopulation = 0;
			/// <summary>
			/// Indexed by (int)era and sized to Era.Count. An entry stays 0 until unlockEra writes
			/// the elapsed real time.
			/// </summary>
			public float[] EraUnlockTimes = new float[(int)Era.Count];
			public bool KnowledgeEnabled = true;
			/// <summary>
			/// Set through setKnowledgeParameters and read back through getTechCostMultiplier.
			/// </summary>
			public float TechCostMultiplier = 1f;
		}

		private SaveState mSaveState = new SaveState();

		/// <summary>
		/// The threshold tables are ascending, which getNextCount relies on. A reward needs a count
		/// exactly equal to an entry.
		/// </summary>
		public static readonly int[] PopulationCounts = { 10, 15, 20, 25, 30, 40, 50, 75, 100, 125, 150, 175, 200, 250, 300, 400, 500 };
		public static readonly int[] RaiderCounts = { 1, 5, 10, 20, 30, 40, 50, 75, 100, 150, 200, 300, 400, 500, 1000 };
		public static readonly int[] AnimalPopulationCounts = { 10, 15, 20, 25, 30, 40, 50, 75, 100, 125, 150, 175, 200, 250, 300, 400, 500 };
		/// <summary>
		/// The private tables are also picked by type in getNextCount(EntityType, int).
		/// </summary>
		private static readonly int[] AnimalCounts = { 1, 5, 10, 50, 100, 250, 500 };
		private static readonly int[] StructureCounts = { 1, 5 };
		/// <summary>
		/// Counts can jump in steps larger than one. Acquiring 15 units at a total of 5 gives 20,
		/// which skips 10, and 20 itself is no entry, so nothing is awarded.
		/// </summary>
		private static readonly int[] ResourceCounts = { 10, 100, 250, 500, 1000 };

		/// <summary>
		/// Gives every existing structure's type one count, so buildings already placed are known.
		/// It calls addEntityKnown directly, so no points or messages result, and calling it again
		/// adds another count per structure.
		/// </summary>
		public void initState()
		{
			List<Entity> structures = EntityManager.CurrentInstance.getTypeEntities<Structure>();
			if( structures != null )
			{
				for( int x = 0; x < structures.Count; ++x )
				{
					var structure = (Structure)structures[x];
					addEntityKnown( structure.getStructureType(), 1 );
				}
			}
		}

		public override void destroy()
		{
			base.destroy();
		}

		/// <summary>
		/// The count is read from EntityManager, not from newHuman. newHuman only supplies the icon
		/// and position for the message.
		/// </summary>
		public void onNewResident( Human newHuman )
		{
			int residentCount = EntityManager.CurrentInstance.getResidentCount();

			// Only add knowledge points when a new population record has been reached
			if( residentCount > mSaveState.MaxPopulation )
			{
				mSaveState.MaxPopulation = residentCount;

				// The record is raised even when the count is not a threshold. For example, 16
				// becomes the record without earning points.
				if( isRelevantCount( residentCount, PopulationCounts ) )
				{
					addKnowledge( StringList.get( "knowledge_population", residentCount.ToString() ),
						ResidentKnowledge, newHuman.getIcon(),
						newHuman.getPosition() );
				}
			}
		}

		/// <summary>
		/// Same record-then-threshold rule as onNewResident, worth 1 point per threshold.
		/// </summary>
		public void onNewResidentAnimal( Animal animal )
		{
			int residentCount = EntityManager.CurrentInstance.getResidentAnimalCount();

			// Only add knowledge points when a new animal population record has been reached
			if( residentCount > mSaveState.MaxAnimalPopulation )
			{
				mSaveState.MaxAnimalPopulation = residentCount;

				if( isRelevantCount( residentCount, AnimalPopulationCounts ) )
				{
					addKnowledge( StringList.get( "knowledge_animal_population", residentCount.ToString() ),
						ResidentAnimalKnowledge, animal.getIcon(),
						animal.getPosition() );
				}
			}
		}

		/// <summary>
		/// The count is raised before the type's knowledge value is checked. A type with 0
		/// knowledge still becomes known but never awards points, and the thresholds are the 1st
		/// and 5th built.
		/// </summary>
		public void onBuildableBuilt( Buildable buildable )
		{
			var entityType = buildable.getBuildableType();
			int structuresBuilt = addEntityKnown( entityType );
			int knowledge = buildable.getPhysicalEntityType().getKnowledge();
			if( knowledge > 0 && isRelevantCount( structuresBuilt, StructureCounts ) )
			{
				string message = structuresBuilt == 1 ? StringList.get( "knowledge_first_structure_built", buildable.getName() )
					: StringList.get( "knowledge_structure_built", buildable.getName(), structuresBuilt.ToString() );
				addKnowledge( message, knowledge, buildable.getIcon(), buildable.getPosition() );
			}
		}

		/// <summary>
		/// Kills are counted per raider human type. getKilledRaiderCount reads only the primitive
		/// human type's total.
		/// </summary>
		public void onRaiderKilled( Raider raider )
		{
			var entityType = raider.getHumanType();
			int raidersKilled = addEntityKnown( entityType );
			if( isRelevantCount( raidersKilled, RaiderCounts ) )
			{
				string message = raidersKilled == 1 ? StringList.get( "knowledge_first_raider_killed" )
					: StringList.get( "knowledge_raider_killed", raidersKilled.ToString() );
				addKnowledge( message, RaiderKilledKnowledge, raider.getIcon(), raider.getPosition() );
			}
		}

		/// <summary>
		/// Shares the per-resource counter with onResourceAcquired. Produced and acquired units
		/// therefore reach the thresholds together, and getProducedResourceCount returns the
		/// combined total.
		/// </summary>
		public void onResourceProduced( ResourceType resourceType, Structure structure )
		{
			int resourcesProduced = addEntityKnown( resourceType );
			if( isRelevantCount( resourcesProduced, ResourceCounts ) )
			{
				string message = resourcesProduced == 1 ? StringList.get( "knowledge_first_resource_produced", resourceType.getName() )
					: StringList.get( "knowledge_resources_produced", resourceType.getName(), resourcesProduced.ToString() );
				// Resource icons are sent with ColoredTexture added to the Knowledge flag.
				addKnowledge( message, 1, resourceType.getIcon(), structure.getPosition(), MessageFlags.ColoredTexture );
			}
		}

		/// <summary>
		/// The whole amount is added in one step, so a threshold inside that step is passed without
		/// a reward.
		/// </summary>
		public void onResourceAcquired( ResourceType resourceType, Vector3 position, int amount = 1 )
		{
			int resourcesAcquired = addEntityKnown( resourceType, amount );
			if( isRelevantCount( resourcesAcquired, ResourceCounts ) )
			{
				string message = resourcesAcquired == 1 ? StringList.get( "knowledge_first_resource_acquired", resourceType.getName() )
					: StringList.get( "knowledge_resources_acquired", resourceType.getName(), resourcesAcquired.ToString() );
				addKnowledge( message, 1, resourceType.getIcon(), position, MessageFlags.ColoredTexture );
			}
		}

		/// <summary>
		/// Uses AnimalCounts, so the 1st, 5th, 10th, 50th and later kills of an animal type award
		/// that type's knowledge value.
		/// </summary>
		public void onAnimalHunted( Animal animal )
		{
			var entityType = animal.getAnimalType();
			int huntedCount = addEntityKnown( animal.getAnimalType() );
			int knowledge = animal.getPhysicalEntityType().getKnowledge();
			if( knowledge > 0 && isRelevantCount( huntedCount, AnimalCounts ) )
			{
				string message = huntedCount == 1 ? StringList.get( "knowledge_first_animal_hunted", entityType.getName() )
					: StringList.get( "knowledge_animals_hunted", entityType.getName(), huntedCount.ToString() );
				addKnowledge( message, knowledge, animal.getIcon(), animal.getPosition() );
			}
		}

		/// <summary>
		/// Linear exact-match search; a count between two entries never matches.
		/// </summary>
		private bool isRelevantCount( int count, int[] counts )
		{
			return( Array.IndexOf( counts, count ) != -1 );
		}

		/// <summary>
		/// Returns the type's running total after adding amount, which callers compare against
		/// their threshold table.
		/// </summary>
		private int addEntityKnown( EntityType entityType, int amount = 1 )
		{
			var count = mSaveState.KnownEntitities.add( entityType, amount );

			return( count );
		}

		public bool isEntityKnown( EntityType entityType )
		{
			return( mSaveState.KnownEntitities.hasEntry( entityType ) );
		}

		/// <summary>
		/// Once no locked techs remain, or while knowledge is disabled, no message is logged and no
		/// points are added. Otherwise the earned amount is appended on a new line and the
		/// Knowledge flag is always set.
		/// </summary>
		public void addKnowledge( string message, int amount, Texture2D targetIcon, Vector3 targetPosition, MessageFlags flags = MessageFlags.None )
		{
			// Check if no more techs can be unlocked.
			if( EntityManager.CurrentInstance.countLockedTechs() == 0 )
				return;

			if( mSaveState.KnowledgeEnabled )
			{
				var messageWithKnowledge = message;
				messageWithKnowledge += "\n" + StringList.get( "knowledge_earned", amount.ToString() );

				MessageLog.CurrentInstance.add( messageWithKnowledge,
					GlobalResources.getIcon( Icon.Techs ),
					targetIcon, targetPosition, MessageFlags.Knowledge | flags );

				mSaveState.KnowledgeAmount += amount;

				GameGuiManager.CurrentInstance.requestRefresh();
			}
		}

		/// <summary>
		/// Only moves forward, so an equal or earlier era is ignored and each era's time is written
		/// once. NoMessage hides only the log entry and refresh. Jumping past eras leaves their
		/// unlock times at 0.
		/// </summary>
		public void unlockEra( Era era, UnlockTechFlags flags = default( UnlockTechFlags ) )
		{
			if( mSaveState.Era < era )
			{
				mSaveState.Era = era;

				string message = StringList.get( "era_unlocked",
					StringList.get( "era_" + Util.camelCaseToLowerCase( era.ToString() ) ) );

				if( ( flags & UnlockTechFlags.NoMessage ) == 0 )
				{
					MessageLog.CurrentInstance.add( message,
						GlobalResources.getIcon( Icon.Techs ),
						null, era, MessageFlags.Era );
					GameGuiManager.CurrentInstance.requestRefresh();
				}

				// Stores elapsed real time from EventManager, narrowed to float.
				mSaveState.EraUnlockTimes[(int)era] = (float)EventManager.CurrentInstance.getRealTimeElapsed();
				EventManager.CurrentInstance.onEraUnlocked();
			}
		}

		/// <summary>
		/// Does not check isUnlockable itself; it creates the Tech entity and applies the cost.
		/// </summary>
		public void unlockTech( TechType techType, UnlockTechFlags flags = default( UnlockTechFlags ) )
		{
			EntityManager.CurrentInstance.createEntity<Tech>( techType );

			if( ( flags & UnlockTechFlags.NoMessage ) == 0 )
			{
				string message = StringList.get( "tech_unlocked", techType.getName() );
				MessageLog.CurrentInstance.add( message,
					GlobalResources.getIcon( Icon.Techs ),
					techType.getIcon(), techType, MessageFlags.Important | MessageFlags.Knowledge );
			}

			if( ( flags & UnlockTechFlags.NoKnowledgePoints ) == 0 )
			{
				// The cost is subtracted and clamped at zero, so 3 points against a cost of 5
				// leaves 0. NoKnowledgePoints skips the cost entirely.
				mSaveState.KnowledgeAmount -= techType.getKnowledgeRequired();
				if( mSaveState.KnowledgeAmount < 0 )
					mSaveState.KnowledgeAmount = 0;
			}

			// An era tech moves the era to its own era. The same flags are passed on, so NoMessage
			// also silences the era message.
			if( techType.hasAnyFlag( EntityFlags.EraTech ) )
			{
				unlockEra( techType.getEra(), flags );
			}

			GameGuiManager.CurrentInstance.requestRefresh();
		}

		public void serialize( Serializer serializer, SerializerState serializerState )
		{
			serializer.serialize( mSaveState, serializerState );
		}

		public void deserialize( Deserializer deserializer, DeserializerState deserializerState )
		{
			deserializer.deserialize( mSaveState, deserializerState );
		}

		public int getKnowledgeAmount()
		{
			return( mSaveState.KnowledgeAmount );
		}

		public Era getEra()
		{
			return( mSaveState.Era );
		}

		public SuperEra getSuperEra()
		{
			// Relies on Era's numeric order: eras before Copper are prehistory, Copper and later
			// are the metal age.
			return( mSaveState.Era < Era.Copper ? SuperEra.Prehistory : SuperEra.MetalAge );
		}

		public int getHuntedAnimalCount( AnimalType animalType )
		{
			return( mSaveState.KnownEntitities.getAmount( animalType ) );
		}

		public int getKilledRaiderCount()
		{
			return( mSaveState.KnownEntitities.getAmount( EntityTypeConstants.CurrentInstance.getPrimitiveHumanType() ) );
		}

		public int getProducedResourceCount( ResourceType resourceType )
		{
			return( mSaveState.KnownEntitities.getAmount( resourceType ) );
		}

		/// <summary>
		/// Scans every tech type and returns at the first one that is still locked and passes
		/// isUnlockable.
		/// </summary>
		public bool anyTechsUnlockable()
		{
			List<EntityType> types = EntityTypeManager.CurrentInstance.getTypeEntities<TechType>();

			int count = types.Count;
			var entityManager = EntityManager.CurrentInstance;
			for( int x = 0; x < count; ++x )
			{
				var tech = (TechType)types[x];

				if( !EntityManager.CurrentInstance.isTechUnlocked( tech ) && isUnlockable( tech ) )
					return( true );
			}

			return( false );
		}

		/// <summary>
		/// An era tech needs the era just before its own; other techs need their own era. For
		/// example, a Copper era tech is open one era before Copper. Requirements must also be met
		/// and the points must be at least the cost.
		/// </summary>
		public bool isUnlockable( TechType techType )
		{
			var requiredEra = (Era)( !techType.hasAnyFlag( EntityFlags.EraTech ) ? techType.getEra()
				: techType.getEra() - 1 );

			return( EntityManager.CurrentInstance.areRequirementsMet( techType ) &&
				getEra() >= requiredEra && !( getKnowledgeAmount() < techType.getKnowledgeRequired() ) );
		}

		public EntityAmounts getKnownEntities()
		{
			return( mSaveState.KnownEntitities );
		}

		public float getEraUnlockTime( Era era )
		{
			return( mSaveState.EraUnlockTimes[(int)era] );
		}

		/// <summary>
		/// When enabled, the milestone is always logged. Only while locked techs remain does it add
		/// MilestoneKnowledge and the earned line.
		/// </summary>
		public void onMilestoneUnlocked( Milestone milestone )
		{
			if( mSaveState.KnowledgeEnabled )
			{
				if( EntityManager.CurrentInstance.countLockedTechs() > 0 )
				{
					string message = StringList.get( "message_milestone_unlocked" ) + ": "
						+ StringList.get( "milestone_" + milestone.getId() );
					message += "\n" + StringList.get( "knowledge_earned", MilestoneKnowledge.ToString() );
					MessageLog.CurrentInstance.add( message,
						GlobalResources.getIcon( Icon.Milestone ),
						null, milestone, MessageFlags.Important );

					mSaveState.KnowledgeAmount += MilestoneKnowledge;
				}
				else
				{
					string message = StringList.get( "message_milestone_unlocked" ) + ": "
						+ StringList.get( "milestone_" + milestone.getId() );
					MessageLog.CurrentInstance.add( message,
						GlobalResources.getIcon( Icon.Milestone ),
						null, milestone, MessageFlags.Important );
				}

				GameGuiManager.CurrentInstance.requestRefresh();
			}
		}

		/// <summary>
		/// Disabling stops awards and milestone messages, but counts still grow and unlockTech
		/// still subtracts costs.
		/// </summary>
		public void setKnowledgeEnabled( bool enabled )
		{
			mSaveState.KnowledgeEnabled = enabled;
		}

		public bool isKnowledgeEnabled()
		{
			return( mSaveState.KnowledgeEnabled );
		}

		/// <summary>
		/// Only animal, structure and resource types pick a table. For any other type, counts stays
		/// null when passed on.
		/// </summary>
		public int getNextCount( EntityType entityType, int count )
		{
			int[] counts = null;
			if( entityType is AnimalType )
				counts = AnimalCounts;
			else if( entityType is StructureType )
				counts = StructureCounts;
			else if( entityType is ResourceType )
				counts = ResourceCounts;

			return( getNextCount( counts, count ) );
		}

		/// <summary>
		/// Returns the first entry strictly above count, relying on ascending order. With
		/// ResourceCounts, 100 gives 250, and anything at or past 1000 gives int.MaxValue.
		/// </summary>
		public int getNextCount( int[] counts, int count )
		{
			int length = counts.Length;
			for( int x = 0; x < length; ++x )
			{
				if( count < counts[x] )
					return( counts[x] );
			}

			return( int.MaxValue );
		}

		public void setKnowledgeParameters( float techCostMultiplier )
		{
			mSaveState.TechCostMultiplier = techCostMultiplier;
		}

		public float getTechCostMultiplier()
		{
			return( mSaveState.TechCostMultiplier );
		}
	}
}

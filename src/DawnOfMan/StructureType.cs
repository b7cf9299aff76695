/*
 * Describes a buildable structure type loaded from a data file: its footprint, crafting setup,
 * repair costs, morale and storage values, particles and transition shader. load fills the state
 * and resolves the particles and shader once, and the getters then expose that state. getCategory
 * derives the buildable category from flags, slots, recipes and requirements, and the help group
 * methods reuse it. createBridgeModel assembles a bridge of repeated tile models for a given
 * length, and the placement helpers turn the cell size into offsets.
 */
using System;
using System.Linq;
using UnityEngine;
using MeldeMex;
using Object = UnityEngine.Object;
using System.IO;

namespace DawnOfMan
{
	public class StructureType : BuildableType
	{
		private State mState = new State();
		
		private Shader mShader;
		private GameObject mFireParticles;

		public const float BridgeTileSize = 3;

		public StructureType()
		{	
		}

		public override void load(string path)
		{
			base.load(path);
			
			var dir = Path.GetDirectoryName(path);
			// The state is read from the same file, after base.load.
			Deserializer.deserializePath(path, mState);

			// Both cell dimensions must be positive, or loading aborts.
			if (mState.CellSize.x <= 0 || mState.CellSize.y <= 0)
			{
				throw new Exception("Structure: " + this + ", has no cell size");
			}

			var reuseCookingParticles = mState.ReuseCookingParticles.Value;
			if (reuseCookingParticles != null)
			{
				// Borrowed particles are read from the other type's field, so that type must have
				// loaded its own particles first or this throws.
				mFireParticles = reuseCookingParticles.mFireParticles;
				if (mFireParticles == null)
				{
					throw new GameException("Structure type " + getName() + ", is reusing fire particles from " + reuseCookingParticles.getName() + ", but there arent any");
				}
			}
			else
			{
				// Otherwise the particles are looked up beside the data file, under a name built
				// from the camel-cased id.
				mFireParticles = ResourceUtil.tryLoad<GameObject>(dir + "/Particles/PrefabParticlesFire" + Util.lowerCaseToCamelCase(getId()));
			}
			
			// Only the first model's first renderer decides between the specular and metallic
			// transition shaders.
			if (mModels[0].GetComponentInChildren<Renderer>().sharedMaterial.HasProperty(ShaderId.Specular))
			{
				mShader = Shader.Find("DawnOfMan/SimpleSpecularTransition");
			}
			else
			{
				mShader = Shader.Find("DawnOfMan/SimpleMetallicTransition");
			}
		}

		public override int getLayer()
		{
			return GameConstants.StructuresLayerIndex;
		}
		
		public EntityAmounts getRepairCosts()
		{
			return mState.RepairCosts;
		}

		public EntityTypeRef<Recipe>[] getRecipes()
		{
			return mState.Recipes;
		}

		public EntityTypeRef<TransportType>[] getProducedTransports()
		{
			return mState.ProducedTransports;
		}

		public GameObject getFireParticles()
		{
			return mFireParticles;
		}

		public GameObject getCraftingParticles()
		{
			// GlobalParticles.NumParticles is the "none" value, so this returns null in that case.
			if (mState.CraftingParticles != GlobalParticles.NumParticles)
			{
				return GlobalResources.getParticles(mState.CraftingParticles);
			}

			return null;
		}

		public EntityAmount getProducedResource()
		{
			return mState.ProducedResource;
		}

		public int getVariantCount()
		{
			return mModels.Length;
		}

		public int getMaxCrafters()
		{
			return mState.MaxCrafters;
		}

		public override BuildableCategory getCategory()
		{
			// Checks run in order and the first match wins, so a wall with human slots is still
			// Defensive, and a mine skips both Residence and Storage.
			if (hasAnyFlag(EntityFlags.Wall | EntityFlags.Gate | EntityFlags.Watchtower))
			{
				return BuildableCategory.Defensive;
			}
			if (hasAnyFlag(EntityFlags.Bridge))
			{
				return BuildableCategory.Transport;
			}
			if (!hasAnyFlag(EntityFlags.Mine))
			{
				if (getCapacity(SlotType.Human) > 0 || getCapacity(SlotType.Animal) > 0)
				{	
					return BuildableCategory.Residence;
				}
			}
			// Structures with slots but no recipes count as storage.
			if (getSlots() != null && getRecipes() == null && !hasAnyFlag(EntityFlags.Mine))
			{
				return BuildableCategory.Storage;	
			}
			if (mState.MoraleRestore > 0)
			{
				return BuildableCategory.Spiritual;
			}
			// The workshop is forced to Production before the smelting check could make it
			// Metallurgy.
			if (getId() == "workshop")
			{
				return BuildableCategory.Production;
			}

			if (hasRequirement("copper_smelting") || hasRequirement("bronze_smelting") || hasRequirement("iron_smelting"))
			{
				return BuildableCategory.Metallurgy;
			}

			return BuildableCategory.Production;
		}

		/// <summary>
		/// Help entries are sorted by the category's enum value.
		/// </summary>
		public override int getHelpGroupOrder()
		{
			return (int) getCategory();
		}

		public override string getHelpGroup()
		{
			return "buildable_category_" + Util.camelCaseToLowerCase(getCategory().ToString());
		}

		public override Texture2D getHelpGroupIcon()
		{
			return GlobalResources.getBuildableCategoryIcon(getCategory());
		}
		
		private bool hasRequirement(String requirement) {
			// Resolves the tech by id on every call.
			return hasRequirement(TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(requirement));
		}
		
		public bool isInterior()
		{
			return hasSlots(SlotType.Human);
		}

		public float getMoraleRestoreCooldown()
		{
			return mState.MoraleRestoreCooldown.Value;
		}
		
		public float getMoraleRestore()
		{
			return mState.MoraleRestore;
		}

		public int getPrestige()
		{
			return mState.Prestige;
		}

		public Shader getTransitionShader()
		{
			return mShader;
		}

		public Vector3 getBoundingVolumeScale()
		{
			return mState.BoundingVolumeScale;
		}

		public override SelectionMode getSelectionMode()
		{
			return hasAnyFlag(EntityFlags.Gate) ? SelectionMode.Double : SelectionMode.Complex;
		}

		public Vector2i getCellSize()
		{
			return mState.CellSize;
		}

		public GameObject createBridgeModel(float constructionProgress, float length, Material material = null)
		{
			var bridge = new GameObject();
			bridge.name = "Bridge";
			
			// Tiles are BridgeTileSize apart and centred on the span: length 10 gives round(3.33)
			// + 1 = 4 tiles and startPosition = -(3 * 3 - 10) * 0.5 = 0.5, so tiles sit at 0.5,
			// 3.5, 6.5 and 9.5, centred on 5.
			var bridgeModelCount = Mathf.RoundToInt(length / BridgeTileSize) + 1;
			var startPosition = -(BridgeTileSize * (bridgeModelCount - 1) - length) * 0.5f;
			
			// seed needs to be length so we always get the same bridge
			var random = new RandomGenerator(Mathf.RoundToInt(length));
			
			for (int i = 0; i < bridgeModelCount; ++i)
			{
				// End tiles use the last variant; inner tiles pick randomly among the others.
				var variant = getVariantCount() - 1;

				if (i > 0 && i < bridgeModelCount - 1)
				{
					variant = random.range(0, getVariantCount() - 1);
				}
				var bridgeChunk = Object.Instantiate(getConstructionModel(constructionProgress, variant));
				bridgeChunk.transform.parent = bridge.transform;
				bridgeChunk.name = "BridgeChunk " + i;
			
				bridgeChunk.transform.position = (startPosition + BridgeTileSize * i) * Constants.Vector3Forward;
				
				// The first end tile is turned half round, so the two end pieces face opposite
				// ways.
				if (i == 0)
				{
					bridgeChunk.transform.rotation = Quaternion.Euler(0, 180, 0);
				}

				// A given material replaces the shared material on each tile's first renderer.
				if (material != null)
				{
					bridgeChunk.GetComponentInChildren<Renderer>().sharedMaterial = material;
				}
			}
			
			return bridge;
		}

		public Vector3 getPlacementOffset()
		{
			Vector2i size = mState.CellSize;
			// An even dimension gets a one-unit shift on that axis, an odd one none: a 3 by 4
			// footprint gives (0, 0, 1).
			return new Vector3(size.x % 2 != 0 ? 0.0f : 1.0f, 0.0f, size.y % 2 != 0 ? 0.0f : 1.0f);
		}
		
		public Vector3 getOrientedPlacementOffset(Quaternion rotation)
		{
			Vector3 placementOffset = getPlacementOffset();
			// The same offset is applied along the rotated forward and right axes.
			return rotation * Constants.Vector3Forward * placementOffset.z + rotation * Constants.Vector3Right * placementOffset.x;
		}

		public Vector3 getChildOffset()
		{
			if (hasAnyFlag(EntityFlags.Bridge))
			{
				return Constants.Vector3Zero;
			}
			// Bridges have no child offset; other structures offset children by the negated cell
			// size.
			return -new Vector3(mState.CellSize.x, 0, mState.CellSize.y);
		}

		public AnimationType getCraftingAnimation()
		{
			return mState.CraftingAnimation;
		}

		public ResourceType getCraftingProp()
		{
			return mState.CraftingProp.Value;
		}

		public float getStorageRadius()
		{
			return mState.StorageRadius;
		}

		public GlobalParticles getDestructionParticles()
		{
			return mState.DestructionParticles;
		}

		public float getConditionRepairThreshold()
		{
			return mState.ConditionRepairThreshold;
		}

		class State
		{
			public EntityAmounts RepairCosts = null;
			public EntityTypeRef<Recipe>[] Recipes = null;
			public EntityTypeRef<TransportType>[] ProducedTransports = null;
			public EntityAmount ProducedResource = null;
			public String CookingParticles = null;
			/// <summary>
			/// Defaults to int.MaxValue, so crafters are uncapped unless the data sets a limit.
			/// </summary>
			public int MaxCrafters = int.MaxValue;
			public EntityTypeRef<StructureType> ReuseCookingParticles = default(EntityTypeRef<StructureType>);
			public Vector3 BoundingVolumeScale = Vector3.one;
			public Vector2i CellSize = new Vector2i(0, 0);
			public AnimationType CraftingAnimation = AnimationType.Crafting;
			public GlobalParticles CraftingParticles = GlobalParticles.NumParticles;
			public EntityTypeRef<ResourceType> CraftingProp = default(EntityTypeRef<ResourceType>);
			public float MoraleRestore = 0;
			public TimeValue MoraleRestoreCooldown = new TimeValue(1200, TimeUnit.Seconds);
			public int Prestige = 0;
			public float StorageRadius = 1.0f;
			public GlobalParticles DestructionParticles = GlobalParticles.DebrisGeneric;
			public float ConditionRepairThreshold = 0.5f;
		}
	}
} 

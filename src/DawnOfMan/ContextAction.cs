/*
 * Describes one context action offered for an entity: its type, icon, flags and optional
 * requirements on season, tech, target type, task and tool attributes. The doable overloads build
 * on each other: the plain one tests season and tech, the entity overload adds flag-driven checks
 * on the associated entity, and the performer overload also needs DirectAllowed and tests the
 * human's age and tools. A failing check returns false, usually after writing a localized reason
 * into errorMessage. Names and tooltips are string-list keys built from the type name passed
 * through Util.camelCaseToLowerCase.
 */
namespace DawnOfMan
{
	using UnityEngine;
	using MeldeMex;

	public class ContextAction
	{
		private ContextActionFlags			mFlags;
		private ContextActionType			mType;
		private Texture2D					mIcon;
		private PhysicalEntityType			mTargetEntityType;
		private Task						mTargetTask;
		/// <summary>
		/// Stays GameAction.Count unless the second constructor or setGameAction supplies one.
		/// </summary>
		private GameAction					mGameAction = GameAction.Count;
		/// <summary>
		/// ResourceAttribute.Count means no tool is needed; the performer's age and tool checks key
		/// off this value.
		/// </summary>
		private ResourceAttribute			mRequiredAttribute = ResourceAttribute.Count;
		/// <summary>
		/// When set, the action is doable only while the current season id matches exactly.
		/// </summary>
		private string						mRequiredSeasonId;
		private TechType					mRequiredTech;
		/// <summary>
		/// Optional second attribute, checked only when a primary one is set; both must then be
		/// satisfied.
		/// </summary>
		private ResourceAttribute			mAltRequiredAttribute = ResourceAttribute.Count;

		public ContextAction(ContextActionType type, ContextActionFlags flags = ContextActionFlags.None)
		{
			mType	= type;
			mFlags	= flags;
			// The default icon comes from the type; setIcon can replace it afterwards.
			mIcon	= GlobalResources.getContextIcon(type);			
		}

		public ContextAction(ContextActionType type, GameAction gameAction, ContextActionFlags flags = ContextActionFlags.None)
		{
			mType		= type;
			mFlags		= flags;
			mGameAction	= gameAction;
			mIcon		= GlobalResources.getContextIcon(type);
		}

		public ContextActionType			getContextActionType()
		{
			return	mType;
		}

		public TechType						getRequiredTech()
		{
			return	mRequiredTech;
		}

		public Texture2D					getIcon()
		{
			return	mIcon;
		}

		public GameAction					getGameAction()
		{
			return	mGameAction;
		}

		/// <summary>
		/// True when any bit of the mask is set, so passing several flags ORed together tests for
		/// at least one.
		/// </summary>
		public bool							hasAnyFlag(ContextActionFlags flags)
		{
			return	(mFlags & flags) != 0;
		}

		public void							setFlag(ContextActionFlags flag)
		{
			mFlags |= flag;
		}

		public void							setGameAction(GameAction gameAction)
		{
			mGameAction = gameAction;
		}

		public void							setRequiredAttributes(ResourceAttribute attribute, ResourceAttribute altAttribute = ResourceAttribute.Count)
		{
			mRequiredAttribute		= attribute;
			mAltRequiredAttribute	= altAttribute;
		}

		public void							setRequiredSeason(string seasonId)
		{
			mRequiredSeasonId = seasonId;
		}

		public void							setRequiredTech(TechType tech)
		{
			mRequiredTech = tech;
		}

		public void							setTargetEntityType(PhysicalEntityType entityType)
		{
			mTargetEntityType = entityType;
		}

		public void							setIcon(Texture2D icon)
		{
			mIcon = icon;
		}

		public string						getName()
		{
			return	StringList.get("context_action_" + Util.camelCaseToLowerCase(mType.ToString()));
		}

		/// <summary>
		/// Order matters: a doable upgrade shows a raw Upgrade: label with the target id; otherwise
		/// a target task, then a target type, supplies the formatting argument, and with neither
		/// the plain name is used.
		/// </summary>
		public string						getTooltip()
		{
			if (mType == ContextActionType.Upgrade && doable())
			{
				return	"Upgrade:" + mTargetEntityType.getId();
			}
			else if (mTargetTask != null)
			{
				return	StringList.get("context_action_" + Util.camelCaseToLowerCase(mType.ToString()), mTargetTask.getName());
			}
			else if (mTargetEntityType == null)
			{
				return	getName();
			}
			else
			{ 
				return	StringList.get("context_action_" + Util.camelCaseToLowerCase(mType.ToString()), mTargetEntityType.getName());
			}
		}

		public void							setTargetTask(Task task)
		{
			mTargetTask = task;
		}

		/// <summary>
		/// Overloads without errorMessage pass a throwaway string so callers can ignore the reason.
		/// </summary>
		public bool							doable()
		{
			string			unused = null;
			
			return	doable(ref  unused);
		}
		
		/// <summary>
		/// Season is tested before tech, so when both fail the message names the season.
		/// </summary>
		public bool							doable(ref string	errorMessage)
		{
			if (mRequiredSeasonId != null)
			{
				if (SeasonManager.CurrentInstance.getSeasonId() != mRequiredSeasonId)
				{
					errorMessage = StringList.get("disabled_reason_invalid_season", mRequiredSeasonId);
					return	false;
				}
			}
			if (mRequiredTech != null)
			{
				if (!EntityManager.CurrentInstance.isTechUnlocked(mRequiredTech))
				{
					errorMessage = StringList.get("disabled_reason_requires_tech", mRequiredTech.getName());
					return	false;
				}
			}
			return	true;
		}

		public bool							doable(PhysicalEntity associatedEntity)
		{
			string			unused = null;

			return	doable(associatedEntity, ref unused);
		}

		public bool							doable(PhysicalEntity associatedEntity, ref string errorMessage)
		{
			// Base season and tech checks run first; each flag below then adds an independent
			// check, and the first failure returns.
			if (!doable(ref errorMessage))
			{
				return	false;
			}

			// Plant is tested before TreeEntity, then Animal; any other entity, null included,
			// fails without a message.
			if (hasAnyFlag(ContextActionFlags.RequiresResource))
			{
				TreeEntity		treeEntity	= associatedEntity as TreeEntity;
				Plant			plant		= associatedEntity as Plant;
				Animal			animal		= associatedEntity as Animal;

				if (plant != null)
				{
					TreeRef		tree = plant.getPlantedTree();

					// A plant with no planted tree counts as exhausted.
					if (tree == null || !TerrainManager.CurrentInstance.treeHasResources(tree))
					{
						errorMessage = StringList.get("disabled_reason_exhausted");
						return	false;
					}
				}
				else if (treeEntity != null)
				{
					if (!TerrainManager.CurrentInstance.treeHasResources(treeEntity.getTreeRef()))
					{
						errorMessage = StringList.get("disabled_reason_exhausted");
						return	false;
					}
				}
				else if (animal != null)
				{
					// An animal passes only when its production ratio is at least 0.999.
					if (animal.getProductionRatio() < 0.999f)
					{
						errorMessage = StringList.get("disabled_reason_exhausted");
						return	false;
					}
				}
				else
				{
					return	false;
				}
			}

			if (hasAnyFlag(ContextActionFlags.RequiresFish))
			{
				BankEntity		bankEntity = associatedEntity as BankEntity;
				// Fish and mud each need an amount of at least 0.332 on the bank; a non-bank
				// entity fails.
				if (bankEntity == null || bankEntity.getBankRef().getBank().getFishAmount() < 0.332f)
				{
					errorMessage = StringList.get("disabled_reason_exhausted");
					return	false;
				}
			}

			if (hasAnyFlag(ContextActionFlags.RequiresMud))
			{
				BankEntity		bankEntity = associatedEntity as BankEntity;
				if (bankEntity == null || bankEntity.getBankRef().getBank().getMudAmount() < 0.332f)
				{
					errorMessage = StringList.get("disabled_reason_exhausted");
					return	false;
				}
			}

			if (hasAnyFlag(ContextActionFlags.RequiresAnimals))
			{
				Structure		structure = associatedEntity as Structure;
				// The structure must hold at least one animal.
				if (structure == null || !structure.containsAny<AnimalType>())
				{
					errorMessage = StringList.get("disabled_reason_no_animals");
					return false;
				}
			}

			if (hasAnyFlag(ContextActionFlags.RequiresYoungAnimal))
			{
				Animal		animal = associatedEntity as Animal;
				if (animal == null || animal.getAge() != Age.Young)
				{
					errorMessage = StringList.get("disabled_reason_not_young");
					return	false;
				}
			}

			// This check and the next two return false without setting errorMessage, so the caller
			// keeps whatever text it passed in.
			if (hasAnyFlag(ContextActionFlags.RequiresPriority))
			{
				if (associatedEntity == null || !associatedEntity.shouldHavePriorityContextAction())
				{
					return	false;
				}
			}

			if (hasAnyFlag(ContextActionFlags.RequiresAliveAnimal))
			{
				Animal		animal = associatedEntity as Animal;
				if (animal == null || !animal.isAlive())
				{
					return	false;
				}
			}

			if (hasAnyFlag(ContextActionFlags.RequiresExtractable))
			{
				Being		being = associatedEntity as Being;
				if (being == null || being.getExtractableResources() == null)
				{
					return	false;
				}
			}

			// The plant lookup runs after the tree-entity one, so a plant's planted tree takes
			// precedence; no tree at all fails as not grown.
			if (hasAnyFlag(ContextActionFlags.RequiresGrown))
			{
				TreeRef		tree = null;
				TreeEntity	treeEntity = associatedEntity as TreeEntity;
				if (treeEntity != null)
				{
					tree = treeEntity.getTreeRef();
				}
				Plant		plant = associatedEntity as Plant;
				if (plant != null)
				{
					tree = plant.getPlantedTree();
				}

				if (tree == null || !TerrainManager.CurrentInstance.treeIsFullyGrown(tree))
				{
					errorMessage = StringList.get("disabled_reason_not_grown");
					return false;
				}
			}

			if (hasAnyFlag(ContextActionFlags.RequiresDamaged))
			{
				Structure	structure = associatedEntity as Structure;
				if (structure == null || !structure.needsRepair())
				{
					errorMessage = StringList.get("disabled_reason_not_damaged");
					return	false;
				}
			}

			if (hasAnyFlag(ContextActionFlags.RequiresOperational))
			{
				if (associatedEntity == null || !associatedEntity.isOperational())
				{
					errorMessage = StringList.get("disabled_reason_not_operational");
					return	false;
				}
			}

			// Fails for any non-plant entity as well as for a plant already planted.
			if (hasAnyFlag(ContextActionFlags.RequiresNotPlanted))
			{
				Plant		plant = associatedEntity as Plant;
				if (plant == null || plant.isPlanted())
				{
					errorMessage = StringList.get("disabled_reason_already_planted");
					return	false;
				}
			}

			return	true;
		}

		public bool							doable(PhysicalEntity associatedEntity, Human performer, ref string errorMessage)
		{
			// Without DirectAllowed the action is never doable by a performer, and no reason is
			// given.
			if (!hasAnyFlag(ContextActionFlags.DirectAllowed))
			{
				return	false;
			}

			if (!doable(associatedEntity, ref errorMessage))
			{
				return	false;
			}

			// The two ifs nest: a young performer is refused only when a tool attribute is
			// required or RequiresAdult is set.
			if (mRequiredAttribute != ResourceAttribute.Count || hasAnyFlag(ContextActionFlags.RequiresAdult))
			if (performer.getAge() == Age.Young)
			{
				errorMessage = StringList.get("disabled_no_children_allowed", getName());
				return	false;
			}

			// A tool need is met if the performer already has the tool or any free resource with
			// that attribute exists. Example: the primary met by the performer's tool but an
			// alternative with neither tool nor free resource still fails with the no-tools
			// message.
			if (mRequiredAttribute != ResourceAttribute.Count)
			{
				if (!performer.hasTool(mRequiredAttribute, false) &&
					!EntityManager.CurrentInstance.anyFreeResourcesWithAttibute(mRequiredAttribute))
				{
					errorMessage = StringList.get("disabled_no_tools_available", getName());
					return	false;
				}
				if (mAltRequiredAttribute != ResourceAttribute.Count)
				{
					if (!performer.hasTool(mAltRequiredAttribute, false) &&
						!EntityManager.CurrentInstance.anyFreeResourcesWithAttibute(mAltRequiredAttribute))
					{
						errorMessage = StringList.get("disabled_no_tools_available", getName());
						return false;
					}
				}
			}

				return	true;
		}
	}
}

/*
 * Represents a resource item whose condition stat wears down over time and with use. tick divides
 * timeStep by the type's decay time, scaled by the container's durability factor, destroys the
 * entity once the condition hits zero, tracks how long it has sat unstored, and copies its
 * parent's nearest navigation node. isFree, isCurrentlyUnstored and isTradeable classify the item
 * from its active state, targeters, lock, parent structure flags and crafting needs. Stat keeps a
 * value in 0..1 whose decay and increase clamp at the ends and report reaching them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class Resource : PhysicalEntity
	{
		/// <summary>
		/// Cooked, Indestructible and Locked are plain flags set through setters. UnstoredTime
		/// grows in tick while the item counts as unstored.
		/// </summary>
		public class ResourceSaveState
		{
			public bool Cooked = false;
			public bool Indestructible = false;
			public bool Locked = false;
			public float UnstoredTime = 0.0f;
		}

		/// <summary>
		/// Created through addStat in the constructor and used for both time decay and usage decay.
		/// </summary>
		private Stat mCondition;

		private ResourceSaveState mResourceSaveState = new ResourceSaveState();

		// Save functions

		public Resource()
		{
			mCondition = addStat(StatType.Condition, Icon.Condition);
			mPhysicalEntitySaveState.DerivedState = mResourceSaveState;
		}

		public ResourceType getResourceType()
		{
			return (ResourceType)mSaveState.EntityType.Value;
		}

		// Gameplay functions

		public Stat getCondition()
		{
			return mCondition;
		}

		public override void tick(float timeStep)
		{
			base.tick(timeStep);

			// Time decay is skipped for locked items, for types with no decay time, and for items
			// held by humans with NoOutfitChange.
			if (shouldDecay())
			{
				ResourceType resourceType = getResourceType();
				float decayTime = resourceType.getDecayTime();
				Slot container = mPhysicalEntitySaveState.Container.Value;
				if (container != null)
				{
					// A factor of 2 doubles the decay time, so each tick removes half as much
					// condition.
					decayTime *= container.getDurabilityFactor();
				}

				// For example, a decay time of 100 and a timeStep of 0.5 take 0.005 per tick, so
				// full condition lasts 100 s. When the stat reaches zero the entity is destroyed.
				if (mCondition.decay(timeStep / decayTime))
				{
					if (hasAnyFlag(EntityFlags.Edible))
					{
						TransientSingleton<MessageLog>.CurrentInstance.add(
							StringList.get("message_resource_decay", getName()),
							GlobalResources.getIcon(Icon.Decay), getIcon(), getPosition(), MessageFlags.Condensable | MessageFlags.ColoredTexture);
					}

					// The carrier is read before destroyPhysicalEntity so its prop and walk
					// animation can be refreshed afterwards, if it is still active.
					Human human = getParent() as Human;
					TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);
					if (human != null && human.isActive())
					{
						human.setAutoResourceProp();
						human.resetWalkAnimation();
					}
				}
			}

			// Any tick spent stored or locked resets the counter to zero.
			if (isCurrentlyUnstored())
			{
				mResourceSaveState.UnstoredTime += timeStep;
			}
			else
			{
				mResourceSaveState.UnstoredTime = 0.0f;
			}

			PhysicalEntity parent = getParent();
			if (parent != null)
			{
				mNearestActiveNode = parent.getNearestActiveNode();
			}
		}

		/// <summary>
		/// The zero-decay-time check also keeps tick from dividing by zero.
		/// </summary>
		public bool shouldDecay()
		{
			if (isLocked())
			{
				return false;
			}
			else if (getResourceType().getDecayTime() == 0.0f)
			{
				return false;
			}
			else
			{
				Human human = getParent() as Human;
				if (human != null && human.hasAnyBehaviorFlag(BehaviorFlags.NoOutfitChange))
				{
					return false;
				}
			}
			return true;
		}

		public override GuiLayout getTooltipLayout()
		{
			GuiGridLayout outerLayout = new GuiGridLayout(1);
			outerLayout.setOuterMargin(GuiConstants.getMargin());

			GuiGridLayout barLayout = new GuiGridLayout(1);
			barLayout.setMargin(0.0f);

			GuiGridLayout conditionLayout = new GuiGridLayout(-1);
			conditionLayout.setMargin(0.0f);
			conditionLayout.add(new GuiImage(GlobalResources.getIcon(mCondition.getIcon()), GuiElementSize.VerySmall));
			conditionLayout.add(new GuiSpacing(GuiConstants.getMargin() * 0.5f, 1.0f));
			// The method groups are passed rather than values, so the bar reads the condition and
			// colour live.
			conditionLayout.add(new GuiBar(mCondition.getName(), mCondition.getValue, mCondition.getColor, GuiElementSize.Small, GuiFlags.CenterVertically));
			barLayout.add(conditionLayout);

			outerLayout.add(barLayout);
			return outerLayout;
		}

		/// <summary>
		/// The checks run in order. A targeted item is never free. Very heavy items follow the
		/// transport rule. Active items are free. An item in storage is free. Otherwise an item in
		/// a structure is not free if it is locked, if it is drink or herbivore food in a structure
		/// holding animals, or if the structure needs it for crafting. An inactive item with no
		/// parent structure is not free.
		/// </summary>
		public bool isFree()
		{
			if (getTargeterCount() > 0)
			{
				return false;
			}
			else if (hasAnyFlag(EntityFlags.VeryHeavy))
			{
				// Free only while a working transport still needs attachments
				Transport transport = getParent() as Transport;
				return transport != null && transport.isOperational() && transport.needsAttachments();
			}
			else if (isActive())
			{
				return true;
			}
			else
			{
				Structure structure = getParentStructure();
				if (structure != null)
				{
					if (structure.hasAnyFlag(EntityFlags.Storage))
					{
						return true;
					}
					else if (mResourceSaveState.Locked)
					{
						return false;
					}
					else
					{
						if (hasAnyFlag(EntityFlags.Drink | EntityFlags.HerbivoreEdible))
						{
							if (structure.containsAny<AnimalType>())
							{
								return false;
							}
						}
						if (structure.isRequiredForCrafting(getResourceType()))
						{
							return false;
						}
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Locked items never count as unstored and active items always do. An item inside a
		/// structure counts as unstored only when that structure has neither the Storage nor the
		/// Shelter flag and does not need the item for crafting.
		/// </summary>
		public bool isCurrentlyUnstored()
		{
			if (isLocked())
			{
				return false;
			}
			else if (isActive())
			{
				return true;

			}
			else
			{
				Structure structure = getParentStructure();
				if (structure != null && !structure.hasAnyFlag(EntityFlags.Storage | EntityFlags.Shelter) && !structure.isRequiredForCrafting(getResourceType()))
				{
					return true;
				}
			}
			return false;
		}

		public float getUnstoredTime()
		{
			return mResourceSaveState.UnstoredTime;
		}

		/// <summary>
		/// Activation unlocks the item and finds the nearest active node from its own position.
		/// </summary>
		protected override void onActivate()
		{
			mResourceSaveState.Locked = false;
			mNearestActiveNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(getPosition());
		}

		protected override void onDeactivate()
		{
			// Deactivated items take their parent's node, so a parent must exist here.
			mNearestActiveNode = getParent().getNearestActiveNode();
		}

		/// <summary>
		/// Removes usage decay times amount from the condition. For example, 0.25 × 2 removes 0.5.
		/// It returns true only when this destroys the item; indestructible items never lose
		/// condition here.
		/// </summary>
		public bool onUsage(int amount = 1)
		{
			if (!mResourceSaveState.Indestructible)
			{
				if (mCondition.decay(getResourceType().getUsageDecay() * amount))
				{
					TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);
					return true;
				}
			}
			return false;
		}

		public void setCooked()
		{
			mResourceSaveState.Cooked = true;
		}

		public bool isCooked()
		{
			return mResourceSaveState.Cooked;
		}

		public override List<ContextAction> getContextActions()
		{
			List<ContextAction> actions = new List<ContextAction>();

			// Types with an upgrade offer a prepare-for-transport action that targets the upgrade
			// type.
			PhysicalEntityType upgradeType = getPhysicalEntityType().getUpgrade();
			if (upgradeType != null)
			{
				ContextAction prepareAction = new ContextAction(ContextActionType.PrepareForTransport, ContextActionFlags.None);
				prepareAction.setTargetEntityType(upgradeType);
				prepareAction.setIcon(upgradeType.getIcon());
				actions.Add(prepareAction);
			}

			if (isActive())
			{
				actions.Add(new ContextAction(ContextActionType.Recycle, GameAction.Remove, ContextActionFlags.None));
			}

			return actions;
		}

		public void setIndestructible(bool indestructuble)
		{
			mResourceSaveState.Indestructible = indestructuble;
		}

		/// <summary>
		/// Very heavy items are approached at the front edge: position plus direction times the
		/// maximum half size. When the item is inactive, the parent's direction and size are used
		/// instead.
		/// </summary>
		public override Vector3 getTargetingPosition()
		{
			if (hasAnyFlag(EntityFlags.VeryHeavy))
			{
				if (isActive())
				{
					return getPosition() + getDirection() * getMaxHalfSize();
				}
				else
				{
					PhysicalEntity parent = getParent();
					return getPosition() + parent.getDirection() * parent.getMaxHalfSize();
				}
			}
			return base.getTargetingPosition();
		}

		public override float getTargetDistance()
		{
			if (hasAnyFlag(EntityFlags.VeryHeavy))
			{
				return 1.0f;
			}

			return base.getTargetDistance();
		}

		/// <summary>
		/// Mobility follows the parent; an item with no parent is immobile.
		/// </summary>
		public override bool isMobile()
		{
			PhysicalEntity parent = getParent();
			if (parent != null)
			{
				return parent.isMobile();
			}
			return false;
		}

		public void setLocked(bool locked)
		{
			mResourceSaveState.Locked = locked;
		}

		public override bool isLocked()
		{
			return mResourceSaveState.Locked;
		}

		public override bool hasColorIcon()
		{
			return true;
		}

		public override bool hasToUpdate()
		{
			return false;
		}

		/// <summary>
		/// Tradeable only when the type allows it, condition is at least 0.1, the item is free, it
		/// sits in a storage structure, and it is not pending destruction.
		/// </summary>
		public bool isTradeable()
		{
			if (!getResourceType().isTradeable())
			{
				return false;
			}
			else if (mCondition.getValue() < 0.1f)
			{
				return false;
			}
			else if (!isFree())
			{
				return false;
			}
			else
			{
				Structure structure = getParentStructure();
				if (structure == null || !structure.hasAnyFlag(EntityFlags.Storage))
				{

					return false;
				}
				else if (TransientSingleton<EntityManager>.CurrentInstance.isPendingDestruction(this))
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Only StatState, the type and the value, is serialized. The icon, warning sign and enabled
	/// flag are not.
	/// </summary>
	public class Stat : SelfSerializable
	{
		private class StatState
		{
			public StatType StatType;
			public float Value;
		}

		private Icon mIcon;
		private WarningSign mWarningSign = WarningSign.Count;

		private bool mEnabled = true;

		private StatState mState = new StatState();

		// Save functions

		public Stat()
		{
			mIcon = Icon.Count;
			mWarningSign = WarningSign.Count;
		}

		public Stat(StatType statType, Icon icon = Icon.Count, WarningSign warningSign = WarningSign.Count)
		{
			mState.StatType = statType;
			mIcon = icon;
			mWarningSign = warningSign;

			// New stats start at full value.
			mState.Value = 1.0f;
		}

		public void serialize(Serializer serializer, SerializerState serialzerState)
		{
			serializer.serializeCondensed(mState, serialzerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserializeCondensed(mState, deserializerState);
		}

		public string getName()
		{
			return StringList.get("stat_" + Util.camelCaseToLowerCase(mState.StatType.ToString()));
		}

		// Gameplay functions

		public StatType getStatType()
		{
			return mState.StatType;
		}

		public float getValue()
		{
			return mState.Value;
		}

		public bool isCritical()
		{
			return mState.Value < 0.25f;
		}

		public bool isLow()
		{
			return mState.Value < 0.5f;
		}

		/// <summary>
		/// Clamps at 0 and reports reaching it. For example, 0.3 - 0.5 leaves 0 and returns true.
		/// </summary>
		public bool decay(float amount)
		{
			mState.Value -= amount;
			if (mState.Value <= 0.0f)
			{
				mState.Value = 0.0f;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Mirrors decay: the value clamps at 1 and the method returns true once full.
		/// </summary>
		public bool increase(float amount)
		{
			mState.Value += amount;
			if (mState.Value >= 1.0f)
			{
				mState.Value = 1.0f;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clamps at both ends and reports nothing, unlike decay and increase.
		/// </summary>
		public void offset(float amount)
		{
			mState.Value += amount;
			mState.Value = Mathf.Clamp01(mState.Value);
		}

		public bool isMin()
		{
			return mState.Value <= 0.0f;
		}

		public bool isMax()
		{
			return mState.Value >= 1.0f;
		}

		public void setValue(float value)
		{
			mState.Value = Mathf.Clamp01(value);
		}

		public void setWarningSign(WarningSign warningSign)
		{
			mWarningSign = warningSign;
		}

		public WarningSign getWarningSign()
		{
			return mWarningSign;
		}

		/// <summary>
		/// Maps the value to a bar colour by ascending thresholds. For example, 0.05 is red, 0.15
		/// orange, 0.25 yellow and 0.5 green.
		/// </summary>
		public Color getColor()
		{
			float thresholdValue = getValue();
			if (thresholdValue < 0.09990001f)
			{
				return GuiSettings.Instance.BarRed;
			}
			else if (thresholdValue < 0.19980001f)
			{
				return GuiSettings.Instance.BarOrange;
			}
			else if (thresholdValue < 0.3f)
			{
				return GuiSettings.Instance.BarYellow;
			}
			return GuiSettings.Instance.BarGreen;
		}

		public Icon getIcon()
		{
			return mIcon;
		}

		public void setEnabled(bool enabled)
		{
			mEnabled = enabled;
		}

		public bool isEnabled()
		{
			return mEnabled;
		}
	}
}

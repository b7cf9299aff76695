/*
 * Animals in the simulation, covering wild and domestic ones on land or in the air. The class
 * keeps its own persistent fields in an AnimalSaveState that the constructor attaches to the base
 * save state. Each tick counts down the danger-check timer. For living domestic animals, the tick
 * also advances production by age, decays health when a need bottoms out, and queues shear, milk
 * or slaughter tasks through TaskManager when nothing else targets the animal. Leader and follower
 * links are written in both directions by link and undone by removeLinks on destroy and on death.
 * Available player actions and AI rule sets depend on team, domestic flag, age and environment
 * type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	//--------------------------------------------------------------------------------

	public class Animal : Being
	{
		/// <summary>
		/// Found by its "HumanAnchor" text tag in onModelCreated and returned by getHumanAnchor; it
		/// stays unset until a model has been created.
		/// </summary>
		private GameObject mHumanAnchor;

		/// <summary>
		/// Holds the animal-only persistent fields: follower list, leader reference, alpha flag,
		/// production and danger timers, and current threat.
		/// </summary>
		private AnimalSaveState mAnimalSaveState = new AnimalSaveState();

		//--------------------------------------------------------------------------------

		public Animal()
		{
			// The constructor stores this same object as the base state's derived part, so changes
			// made through mAnimalSaveState are visible through mBeingSaveState.
			mBeingSaveState.DerivedState = mAnimalSaveState;
		}

		//--------------------------------------------------------------------------------
		// PhysicalEntity virtuals.
		//--------------------------------------------------------------------------------

		public override void destroy()
		{
			// Free all follower animals.

			removeLinks();

			// Links are cleared before the base destroy, so no follower keeps a Reference to a
			// destroyed leader and the leader's list no longer holds this animal.
			base.destroy();
		}

		//--------------------------------------------------------------------------------
		// SelfSerializable implementation.
		//--------------------------------------------------------------------------------

		public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
		{
			// The team is written before base.initState runs: domestic types start on the player
			// team and all others start neutral.
			mSaveState.Team = entityType.hasAnyFlag(EntityFlags.Domestic) ? Team.Player : Team.Neutral;
			
			base.initState(entityId, entityType, parameters);
		}

		//--------------------------------------------------------------------------------

		public override void init()
		{
			// The subtitle is built from the age and gender already in the save state, before the
			// base init runs.
			updateSubtitle();

			base.init();

			// Neutral animals and air animals have nutrition, hydration and temperature switched
			// off; stamina is left as the base init set it.
			if (getTeam() == Team.Neutral || getEnvironmentType() == EnvironmentType.Air)
			{
				mNutrition.setEnabled(false);
				mHydration.setEnabled(false);
				mTemperature.setEnabled(false);
			}
			else
			{
				// For non-neutral land animals, temperature is tracked only when domestic and
				// nutrition only when not commensal; hydration keeps its state from the base init.
				mTemperature.setEnabled(hasAnyFlag(EntityFlags.Domestic));
				mNutrition.setEnabled(!hasAnyFlag(EntityFlags.Commensal));
			}

			// All four stats get the same WarningSign.Count value, whether or not they were
			// enabled above.
			mNutrition.setWarningSign(WarningSign.Count);
			mHydration.setWarningSign(WarningSign.Count);
			mTemperature.setWarningSign(WarningSign.Count);
			mStamina.setWarningSign(WarningSign.Count);

			// Marks shear or milk as repeating based on what the animal produces, so tick queues
			// those tasks automatically.
			initRepearContextActions();
		}

		//--------------------------------------------------------------------------------

		public override void	tick(float timeStep)
		{
			base.tick(timeStep);

			// Counts down only while positive, so the value can end slightly below zero (0.1 minus
			// a 0.3 step gives -0.2). hasToCheckDanger then reports true until setNextDangerCheck
			// rearms it.
			if (mAnimalSaveState.NextDangerCheck > 0.0f)
			{
				mAnimalSaveState.NextDangerCheck -= timeStep;
			}

			if (hasAnyFlag(EntityFlags.Domestic) && isAlive())
			{
				// Scaled by getProductionSpeedFactor: a young animal with a 2-second step gains
				// 1.0. The timer keeps growing past the production threshold until produce resets
				// it.
				mAnimalSaveState.ProductionTimer += timeStep	* getProductionSpeedFactor();

				// Stat related actions.
				
				if (isStatMin(mNutrition) || isStatMin(mHydration) || isStatMin(mTemperature))
				{
					// Health decays by timeStep / HealthDecayTime while any of the three needs
					// sits at its minimum.
					mHealth.decay(timeStep / GameplayConstants.HealthDecayTime);
				}

				TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

				//
				// Repeatable context actions.
				//
				
				// If attached, consume resources. 
				if (getAttachedEntity() != null)
				{
					// While attached to another entity, nutrition and hydration each rise by a
					// fixed 1.0 per tick, independent of timeStep.
					mNutrition.increase(1.0f);
					mHydration.increase(1.0f);
				}

				// A shear task is queued only when production is ready and no task already targets
				// this animal, which keeps it from being queued repeatedly on later ticks.
				if (isRepeatContextAction(ContextActionType.Shear))
				{
					if (isProductionReady())
					{
						if (!taskManager.anyTasksTargeting(this))
						{
							taskManager.createEntityTask<TaskShear>(this);
						}
					}
				}

				if (isRepeatContextAction(ContextActionType.Milk))
				{
					if (isProductionReady())
					{
						if (!taskManager.anyTasksTargeting(this))
						{
							taskManager.createEntityTask<TaskMilk>(this);
						}
					}
				}

				// Death by age.
				if (getTeam() == Team.Player)
				{
					// Only active animals on the player team are checked. When they reach the
					// type's death age they get a slaughter task, unless they are commensal or
					// already targeted.
					if (isActive())
					{
						if (getYearsOld() >= getAnimalType().getDeathYearsOld())
						{
							if (!taskManager.anyTasksTargeting(this) &&
								!hasAnyFlag(EntityFlags.Commensal))
							{
								taskManager.createEntityTask<TaskSlaughter>(this);
							}
						}
					}
				}
			}

			//
			// Auto heal.
			//

			if (shouldRegenerateHealth())
			{
				// Health recovers at timeStep / HealthRecoveryTime only without a condition and
				// with nutrition, hydration and temperature all optimal.
				if (!hasCondition() &&
					isStatOptimal(mNutrition) &&
					isStatOptimal(mHydration) &&
					isStatOptimal(mTemperature))
				{
					mHealth.increase(timeStep / GameplayConstants.HealthRecoveryTime);
				}
			}

			// Reset threat on idle.
			if (isIdle())
			{
				// Clears the threat stored by onEscapeThreat once the animal goes idle, so
				// getThreat returns null afterwards.
				mAnimalSaveState.Threat.Value = null;
			}
		}

		//--------------------------------------------------------------------------------

		public bool	isPlayerControlled()
		{
			SettlementManager settlementManager = TransientSingleton<SettlementManager>.CurrentInstance;

			// The check is per animal type, not per instance: every animal of the controllable
			// type counts as player-controlled while the AnimalControl gameplay flag is set.
			return settlementManager.hasAnyGameplayFlag(GameplayFlags.AnimalControl) &&
				settlementManager.getControllableAnimal() == getAnimalType();
		}

		//--------------------------------------------------------------------------------

		private bool	shouldRegenerateHealth()
		{
			// Dead animals never heal. Living ones heal only if domestic or player-controlled, so
			// wild neutral animals do not regenerate.
			if (isDead())
			{
				return false;
			}

			if (hasAnyFlag(EntityFlags.Domestic))
			{
				return true;
			}

			if (isPlayerControlled())
			{
				return true;
			}

			return false;
		}

		//--------------------------------------------------------------------------------

		private float getProductionSpeedFactor()
		{
			// Old animals produce at 0.75 and young at 0.5; any other age produces at 1.0. At 0.5,
			// production takes twice as long.
			if (getAge() == Age.Old)
			{
				return 0.75f;
			}
			else if (getAge() == Age.Young)
			{
				return 0.5f;
			}

			return 1.0f;
		}

		//--------------------------------------------------------------------------------

		private void	initRepearContextActions()
		{
			// Both flags can be set only if the same type yields both wool and milk; each check
			// looks at the first production entry only.
			if (producesWool())
			{
				setRepeatContextAction(ContextActionType.Shear, true);
			}

			if (producesMilk())
			{
				setRepeatContextAction(ContextActionType.Milk, true);
			}
		}

		//--------------------------------------------------------------------------------
		// Entity virtuals.
		//--------------------------------------------------------------------------------

		public override bool isSelectable()
		{
			// The base class must allow selection first; after that, only air-environment types
			// are refused.
			if (!base.isSelectable())
			{
				return false;
			}

			// Human anchor is selected through human.
			return (getAnimalType().getEnvironmentType() != EnvironmentType.Air);
		}

		//--------------------------------------------------------------------------------

		public bool	producesResource()
		{
			// Used to tell whether the animal has a recurrent wool or milk yield at all.
			return (producesWool() || producesMilk());
		}

		//--------------------------------------------------------------------------------

		public override void updateSubtitle()
		{
			// Gives, for example, the age string followed by a space and the gender string.
			mSubtitle = AgeUtil.getAnimalAgeString(mBeingSaveState.Age) + " " + GenderUtil.getGenderString(mBeingSaveState.Gender);
		}

		//--------------------------------------------------------------------------------
		// Animal implementation.
		//--------------------------------------------------------------------------------

		public AnimalType getAnimalType()
		{
			// An explicit cast, so an entity type that is not an AnimalType throws
			// InvalidCastException.
			return (AnimalType)mSaveState.EntityType.Value;
		}

		//--------------------------------------------------------------------------------

		public Animal getReference()
		{
			// The leader this animal follows, set by the leader's link call; it is null when not
			// following.
			return mAnimalSaveState.Reference.Value;
		}

		//--------------------------------------------------------------------------------

		public int	getFollowerCount()
		{
			// Followers is created lazily by link and reset to null by removeLinks, so null means
			// zero followers.
			if (mAnimalSaveState.Followers != null)
			{
				return mAnimalSaveState.Followers.Count;
			}

			return 0;
		}

		//--------------------------------------------------------------------------------

		public Animal getFollower(int i)
		{
			// There is no null or range check: callers must keep i between 0 and
			// getFollowerCount() - 1.
			return mAnimalSaveState.Followers[i];
		}

		//--------------------------------------------------------------------------------

		public void	link(Animal follower)
		{
			// Check that we do not do anything like saving a link to a destroyed entity.

			if (follower == null)
			{
				// These checks throw before any state changes, so a failed link leaves both
				// animals unchanged.
				throw new Exception("Follower is nulll");
			}

			if (isDestroyed())
			{
				throw new Exception("Can not follow destroyed animal");
			}

			if (isDead())
			{
				throw new Exception("Can not follow dead animal");
			}

			// A follower can have only one leader at a time; it must be freed through removeLinks
			// before it can be relinked.
			if (follower.mAnimalSaveState.Reference.Value != null)
			{
				throw new Exception("Follower already follwing some other animal");
			}

			// Finally, link them.
			if (mAnimalSaveState.Followers == null)
			{
				// The list is created on first use; removeLinks sets it back to null.
				mAnimalSaveState.Followers = new EntityList<Animal>();
			}

			mAnimalSaveState.Followers.add(follower);
			// Both sides are written together; removeLinks and removeFollower undo them.
			follower.mAnimalSaveState.Reference = new EntityRef<Animal>(this);
		}

		//--------------------------------------------------------------------------------
		// Being virtuals.
		//--------------------------------------------------------------------------------

		public override void createAiRules(AiRuleList ruleList)
		{
			// Land types get the full ground rule list in this fixed order, plus the attack
			// command. Air types get only the air wander rule, and any other environment type gets
			// no rules.
			EnvironmentType environmentType = getAnimalType().getEnvironmentType();

			if (environmentType == EnvironmentType.Land)
			{
				ruleList.add(new AiRuleDomesticAnimalGoTransport());
				ruleList.add(new AiRuleDomesticAnimalDefend());
				ruleList.add(new AiRuleDomesticAnimalShelter());

				ruleList.add(new AiRuleAnimalAttackSettlement());
				ruleList.add(new AiRuleAnimalGuardYoung());
				ruleList.add(new AiRuleAttackWhenHungry());
				ruleList.add(new AiRuleAnimalCombat());
				ruleList.add(new AiRuleAnimalEscapeDanger());
				ruleList.add(new AiRuleAnimalGoDrink());
				ruleList.add(new AiRuleAnimalGoEatDeadAnimal());
				ruleList.add(new AiRuleAnimalHunt());
				ruleList.add(new AiRuleAnimalGoEatPlants());
				ruleList.add(new AiRuleAnimalFollowReference());
				ruleList.add(new AiRuleDomesticAnimalCombatPositions());
				ruleList.add(new AiRuleAnimalWander());
				ruleList.add(new AiRuleAnimalUnclip());
				ruleList.add(new AiRuleDomesticAnimalGoStore());

				ruleList.add(new CommandAnimalAttack());
			}
			else if (environmentType == EnvironmentType.Air)
			{
				ruleList.add(new AiRuleAirAnimalWander());
			}
		}

		//--------------------------------------------------------------------------------

		public override string getAiRuleId()
		{
			// Every environment except Air, land or otherwise, maps to "LandAnimals".
			EnvironmentType environmentType = getAnimalType().getEnvironmentType();

			if (environmentType == EnvironmentType.Air)
			{
				return "AirAnimals";
			}

			return "LandAnimals";
		}

		//--------------------------------------------------------------------------------

		public override List<ContextAction>	getContextActions()
		{
			// The result is exclusive by case. If a task targets the animal, only cancel is
			// offered. Otherwise a dead animal with extractable resources gets butcher, a living
			// player domestic gets slaughter plus shear or milk, and a living non-domestic gets
			// capture and hunt. Any other case returns an empty list.
			List<ContextAction> contextActions = new List<ContextAction>();

			//
			// Cancel task.
			//

			TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;

			if (taskManager.anyTasksTargeting(this))
			{
				ContextAction cancelTask = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, ContextActionFlags.None);
				
				// The cancel action points at the task found for this animal, so choosing it
				// removes that task.
				cancelTask.setTargetTask(taskManager.getTaskTargetting(new TaskTarget(this)));

				contextActions.Add(cancelTask);			
			}
			else
			{
				//
				// Butcher.
				//
				
				if (getExtractableResources() != null)
				{
					// Butchering applies only to a dead animal and needs the Butchering attribute;
					// CancelableTask allows the resulting task to be cancelled.
					ContextAction hunt = new ContextAction(ContextActionType.Butcher, ContextActionFlags.RequiresDeadAnimal | ContextActionFlags.CancelableTask);
					hunt.setRequiredAttributes(ResourceAttribute.Butchering, ResourceAttribute.Count);
					
					contextActions.Add(hunt);			
				}
				else if (isAlive())
				{
					if (hasAnyFlag(EntityFlags.Domestic))
					{
						if (getTeam() == Team.Player)
						{
							//
							// Slaughter and gather
							//
						
							ContextAction slaughter = new ContextAction(ContextActionType.Slaughter, ContextActionFlags.RequiresAliveAnimal);
							// Slaughter is offered only while the animal is alive and requires the
							// Butchering attribute, like shear.
							slaughter.setRequiredAttributes(ResourceAttribute.Butchering, ResourceAttribute.Count);

							contextActions.Add(slaughter);
							
							if (producesWool())
							{
								ContextAction shear = new ContextAction(ContextActionType.Shear, ContextActionFlags.RequiresAliveAnimal | 
									ContextActionFlags.ProductionMeter | ContextActionFlags.TerrainCursorOnTarget);
								shear.setRequiredAttributes(ResourceAttribute.Butchering, ResourceAttribute.Count);

								contextActions.Add(shear);
							}

							if (producesMilk())
							{
								ContextAction milk = new ContextAction(ContextActionType.Milk, ContextActionFlags.RequiresAliveAnimal | 
									ContextActionFlags.ProductionMeter | ContextActionFlags.TerrainCursorOnTarget);
								// Unlike shear, milking sets no required attributes.
								contextActions.Add(milk);
							}
						}
					}
					else
					{
						TechType domesticationTech = getAnimalType().getDomesticationTech();

						// Capture
						if (getAge() == Age.Young && domesticationTech != null)
						{
							// Capture is offered only for young animals whose type names a
							// domestication tech, and only once that tech is available; it also
							// needs a ranged weapon.
							ContextAction capture = new ContextAction(ContextActionType.Capture, ContextActionFlags.RequiresAliveAnimal | ContextActionFlags.RequiresRangedWeapon);

							capture.setRequiredTech(domesticationTech);

							contextActions.Add(capture);			
						}

						// Hunt
						ContextAction hunt = new ContextAction(ContextActionType.Hunt, ContextActionFlags.RequiresAliveAnimal);
						hunt.setRequiredAttributes(ResourceAttribute.Hunting, ResourceAttribute.Count);
						contextActions.Add(hunt);			
					}
				}
			}

			return contextActions;
		}

		//--------------------------------------------------------------------------------

		private bool	producesMilk()
		{
			if (hasAnyFlag(EntityFlags.Domestic))
			{
				if (getGender() == Gender.Female)
				{
					// Milk needs a domestic female whose type's first recurrent production entry
					// is the milk type; entries after index 0 are not checked.
					EntityAmounts extract = getAnimalType().getRecurrentProduction();

					if (extract != null)
					{
						EntityAmount entry = extract.getEntry(0);

						return entry.getEntityType() == TransientSingleton<EntityTypeConstants>.CurrentInstance.getMilkType();
					}
				}
			}

			return false;
		}

		//--------------------------------------------------------------------------------

		private bool	producesWool()
		{
			if (hasAnyFlag(EntityFlags.Domestic))
			{
				// Unlike milk, wool has no gender check: any domestic animal whose first
				// production entry is wool qualifies.
				EntityAmounts extract = getAnimalType().getRecurrentProduction();

				if (extract != null)
				{
					EntityAmount entry = extract.getEntry(0);

					return entry.getEntityType() == TransientSingleton<EntityTypeConstants>.CurrentInstance.getWoolType();
				}
			}

			return false;
		}

		//--------------------------------------------------------------------------------

		public override	void onDeath(DeathType deathType, Being attacker)
		{
			// Links are removed after the base death handling, so a dead leader frees its
			// followers and leaves its own leader's list.
			base.onDeath(deathType, attacker);

			removeLinks();

			// Display messages only on player animal death.
			if (getTeam() == Team.Player)
			{
				string		deathMessage = null;
				MessageFlags messageFlags = MessageFlags.Condensable;
				Texture2D	deathIcon = null;

				// A null attacker fails this type test, so it takes the else branch.
				if (attacker is Resident)
				{
					// Prevent Slaughter notification after discovering animal domestication.
					if (TransientSingleton<KnowledgeManager>.CurrentInstance.getEra() <= Era.Neolithic)
					{
						deathIcon = GlobalResources.getContextIcon(ContextActionType.Slaughter);
						deathMessage = StringList.get("message_death_slaughtered", getName(), (attacker == null ? "" : attacker.getName()));
					}
				}
				else
				{
					// We don't notify old age death on commensal animals.
					
					if (deathType != DeathType.OldAge || !hasAnyFlag(EntityFlags.Commensal))
					{
						deathIcon = GlobalResources.getIcon(Icon.Death);
						string	key = Util.camelCaseToLowerCase(deathType.ToString());				
						deathMessage = StringList.get("message_death_" + key, getName(), (attacker == null ? "" : attacker.getName()));
						messageFlags |= MessageFlags.Negative;
					}
				}

				if (deathMessage != null)
				{
					TransientSingleton<MessageLog>.CurrentInstance.add(deathMessage, deathIcon, getIcon(), getPosition(), messageFlags);
				}

				// Warns when no living player-team being of this type remains.
				if (hasAnyFlag(EntityFlags.Domestic) && TransientSingleton<EntityManager>.CurrentInstance.getAliveBeingCount(Team.Player, getBeingType()) == 0)
				{
					TransientSingleton<MessageLog>.CurrentInstance.add(StringList.get("message_all_animals_dead", getName()), GlobalResources.getIcon(Icon.Death), getIcon(), getPosition(), MessageFlags.Warning);
				}
			}
		}

		//--------------------------------------------------------------------------------
 
		protected override SfxDefinition	getDeathSound()
		{
			return AudioList<AudioListGameEntities>.Instance.getDeathSound(getEntityType());
		}

		//--------------------------------------------------------------------------------

		public override SfxDefinition getIdleSound(out float chance)
		{
			// Returns null with a chance of 0 when the type has no idle sound entry.
			SfxDefinitionEntityIdle entityIdle = AudioList<AudioListGameEntities>.Instance.getIdleSound(getBeingType());

			if (entityIdle != null)
			{
				chance = entityIdle.PlayChance;
			}
			else
			{
				chance = 0.0f;
			}

			return entityIdle;
		}

		//--------------------------------------------------------------------------------
		// Animal implementation.
		//--------------------------------------------------------------------------------

		private void	removeLinks()
		{
			// Remove follower entities to free them.
			if (mAnimalSaveState.Followers != null)
			{
				// Freeing followers only clears their Reference; the list itself is dropped below.
				for (int i = 0 ; i < mAnimalSaveState.Followers.Count ; i++)
				{
					Animal followerAnimal = mAnimalSaveState.Followers[i];

					if (followerAnimal != null)
					{
						followerAnimal.mAnimalSaveState.Reference.Value = null;
					}
				}
			}

			// Remove entry in the reference Animal if necessary.
			if (mAnimalSaveState.Reference.Value != null)
			{
				// getReference must be read before Reference is cleared below, or the leader's
				// list would keep this animal.
				getReference().removeFollower(this);
			}

			// Clear followers animals and ourselves as follower.
			mAnimalSaveState.Followers			= null;
			mAnimalSaveState.Reference.Value	= null;
		}

		//--------------------------------------------------------------------------------

		public void setAlpha(bool alpha)
		{
			mAnimalSaveState.Alpha = alpha;
		}

		//--------------------------------------------------------------------------------

		public bool	isAlpha()
		{
			return mAnimalSaveState.Alpha;
		}

		//--------------------------------------------------------------------------------
		
		public void	removeFollower(Entity entity)
		{
			// Remove same instance
			for (int i = 0 ; i < mAnimalSaveState.Followers.Count ; i++)
			{
				// Compares references and removes only the first match. It assumes Followers is
				// not null, which holds when called from removeLinks because link always fills the
				// leader's list before setting Reference.
				if (mAnimalSaveState.Followers[i] == entity)
				{
					mAnimalSaveState.Followers.removeAt(i);
					break;
				}
			}
		}

		//--------------------------------------------------------------------------------

		public override GameObject getModel()
		{
			// The visual model varies by both age and gender.
			return getAnimalType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender);
		}

		//--------------------------------------------------------------------------------

		public override int	 getColdProtection()
		{
			return getAnimalType().getColdProtection();
		}

		//--------------------------------------------------------------------------------

		public override GuiLayout getTooltipLayout()
		{
			// A single-column layout with title, subtitle, description and one bar each for
			// health, nutrition, hydration and temperature.
			GuiGridLayout gridLayout = new GuiGridLayout(1, GuiFlags.None);
			gridLayout.setOuterMargin(GuiConstants.getMargin());

			GuiLabel titleLabel = new GuiLabel(getIcon(), getName(), GuiElementSize.Medium, GuiFlags.AutoSize);
			titleLabel.setTextColor(GuiSettings.Instance.TextColor);
			gridLayout.add(titleLabel);

			GuiLabel subtitleLabel = new GuiLabel(null, getSubtitle(), GuiElementSize.Small, GuiFlags.AutoSize);
			subtitleLabel.setSkinFont(SkinFont.Normal);
			subtitleLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			gridLayout.add(subtitleLabel);

			// Description
			GuiLabel descriptionLabel = new GuiLabel(getDescription(), GuiElementSize.Small, GuiFlags.None, float.MaxValue);
			descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			gridLayout.add(descriptionLabel);

			// Health, nutrition, hydration, & temperature.
			addTooltipBar(gridLayout, mHealth);
			addTooltipBar(gridLayout, mNutrition);
			addTooltipBar(gridLayout, mHydration);
			addTooltipBar(gridLayout, mTemperature);

			return gridLayout;
		}

		//--------------------------------------------------------------------------------

		private void	addTooltipBar(GuiGridLayout gridLayout, Stat stat)
		{
			GuiGridLayout statLayout = new GuiGridLayout(2, GuiFlags.None);
			statLayout.setMargin(0.0f);
			statLayout.add(new GuiModifier(new GuiImage(GlobalResources.getIcon(stat.getIcon()), GuiElementSize.VerySmall), GuiSettings.Instance.IconColor, ColorModifierType.Color));
			// stat.getValue and stat.getColor are passed as delegates, so the bar reads live
			// values instead of a snapshot.
			statLayout.add(new GuiBar(stat.getName(), stat.getValue, stat.getColor, GuiElementSize.Small, GuiFlags.Smooth));
			gridLayout.add(statLayout);
		}

		//--------------------------------------------------------------------------------

		public override string getSelectionTooltip()
		{
			return getName() + " (" + mBeingSaveState.Age + ")";
		}

		//--------------------------------------------------------------------------------

		public override DangerLevel getDangerLevel()
		{
			// Points: predator 3, retaliating 2, adult 1, max health above 400 adds 1, with the
			// total capped at 4. An adult retaliating predator with 500 health scores 7, which
			// becomes 4; a young plain animal with 300 health scores 0.
			int danger = 0;

			AnimalType animalType = getAnimalType();

			if (animalType.isPredator())
			{
				danger += 3;
			}

			if (animalType.hasAnyFlag(EntityFlags.Retaliates))
			{
				danger += 2;
			}

			if (mBeingSaveState.Age == Age.Adult)
			{
				danger += 1;
			}

			if (animalType.getMaxHealth() > 400.0f)
			{
				danger += 1;
			}

			return (DangerLevel)(Mathf.Min(danger, 4));
		}

		//--------------------------------------------------------------------------------

		public	int	getMaxHunters()
		{
			// Low and Moderate allow 2 hunters, High and VeryHigh allow 3, and any other level
			// allows 1.
			switch (getDangerLevel())
			{
				case DangerLevel.Low			: return 2;
				case DangerLevel.Moderate		: return 2;
				case DangerLevel.High			: return 3;
				case DangerLevel.VeryHigh		: return 3;
				default							: return 1;
			}
		}

		//--------------------------------------------------------------------------------

		public override float getEfficiencyRatio()
		{
			// Efficiency halves if any one of the five stats is critical; there is no extra
			// penalty for more than one.
			if (isStatCritical(mHealth) ||
				isStatCritical(mNutrition) ||
				isStatCritical(mHydration) ||
				isStatCritical(mTemperature) ||
				isStatCritical(mStamina))
			{
				return 0.5f;
			}
			else
			{
				return 1.0f;
			}
		}

		//--------------------------------------------------------------------------------

		public override float getAnimationSpeedScale(AnimationType animationType)
		{
			// Only young animals speed up, and only in the Moving animation.
			if (mBeingSaveState.Age == Age.Young && animationType == AnimationType.Moving)
			{
				return 1.5f;
			}

			return 1.0f;
		}

		//--------------------------------------------------------------------------------

		public void	produce(Being being)
		{
			// Generate produce.
			TransientSingleton<EntityManager>.CurrentInstance.generateEntities(getAnimalType().getRecurrentProduction(), being, GenerationFlags.None);
			// The timer resets to zero after generating, so time beyond the threshold is not
			// carried over into the next cycle.
			mAnimalSaveState.ProductionTimer = 0.0f;
		}

		//--------------------------------------------------------------------------------

		public override bool hasToShelter()
		{
			// Only domestic animals shelter: either their temperature value is below 0.25 or the
			// season has reduced fauna.
			if (hasAnyFlag(EntityFlags.Domestic))
			{
				if (mTemperature.getValue() < 0.25f)
				{
					return true;
				}

				if (TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition().ReducedFauna)
				{
					return true;
				}
			}

			return false;
		}

		//--------------------------------------------------------------------------------

		public override bool hasToExitShelter()
		{
			// A pending slaughter task forces the animal out regardless of weather; otherwise it
			// leaves once temperature is not low and the season is not reduced-fauna.
			if (TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting<TaskSlaughter>(this))
			{
				return true;
			}

			return !mTemperature.isLow() && !TransientSingleton<TerrainManager>.CurrentInstance.getSeasonDefinition().ReducedFauna;
		}

		//--------------------------------------------------------------------------------

		public float getProductionRatio()
		{
			// With the timer at half the production time this gives 0.5. The clamp keeps overshoot
			// at 1.0 until produce resets the timer.
			return Mathf.Clamp01(mAnimalSaveState.ProductionTimer / GameplayConstants.DomesticAnimalProductionTime);
		}

		//--------------------------------------------------------------------------------

		public bool	isProductionReady()
		{
			return isAlive() && isActive() && mAnimalSaveState.ProductionTimer >= GameplayConstants.DomesticAnimalProductionTime; // 960 seconds at normal game speed.
		}

		//--------------------------------------------------------------------------------

		public override GameObject getCollisionModel()
		{
			// Young animals keep a young shape and every other age uses the adult shape, always
			// the male model, so collision ignores gender and old age.
			Age age = (mBeingSaveState.Age == Age.Young) ? Age.Young : Age.Adult;

			return getAnimalType().getModel(age, Gender.Male);
		}

		//--------------------------------------------------------------------------------

		public override void onModelCreated(GameObject model)
		{
			base.onModelCreated(model);

			// Looked up after the base setup so it searches the model just created.
			mHumanAnchor = Util.getObjectWithTextTag(model, "HumanAnchor");
		}

		//--------------------------------------------------------------------------------
		// Combat.
		//--------------------------------------------------------------------------------

		public bool	canRetaliate()
		{
			// Relies on the Age enum's ordering for ages at or past Adult, plus a predator type or
			// a Retaliates flag.
			return getAge() >= Age.Adult && (getAnimalType().isPredator() || getAnimalType().hasAnyFlag(EntityFlags.Retaliates));
		}

		//--------------------------------------------------------------------------------

		public override float getCombatDistance()
		{
			return 30.0f;
		}

		//--------------------------------------------------------------------------------

		public override SfxDefinition3D getHitVoice()
		{
			return AudioList<AudioListGameEntities>.Instance.getHitSound(getEntityType());
		}

		//--------------------------------------------------------------------------------
		// AI implementation
		//--------------------------------------------------------------------------------

		public bool	canUnclip()
		{
			// Delegates to the being's current state object.
			return mBeingSaveState.BeingState.canUnclip();
		}

		//--------------------------------------------------------------------------------

		public bool anyYoungFollowers()
		{
			// Null entries are skipped; the first young follower found ends the scan.
			if (mAnimalSaveState.Followers != null)
			{
				int count = mAnimalSaveState.Followers.Count;
				for (int i = 0 ; i < count ; i++)
				{
					Animal follower = mAnimalSaveState.Followers[i];
					if (follower != null)
					{
						if (follower.getAge() == Age.Young)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		//--------------------------------------------------------------------------------

		public bool	hasToCheckDanger()
		{
			// True initially, because NextDangerCheck starts at 0, and again after tick counts
			// down a rearmed value.
			return mAnimalSaveState.NextDangerCheck <= 0.0f;
		}

		//--------------------------------------------------------------------------------

		public void	setNextDangerCheck(float time)
		{
			mAnimalSaveState.NextDangerCheck = time;
		}

		//--------------------------------------------------------------------------------

		public void	onEscapeThreat(PhysicalEntity being)
		{
			// Only this animal stores the threat. Followers that would react to it are set idle,
			// and their own Threat fields are left untouched.
			mAnimalSaveState.Threat.Value = being;

			if (mAnimalSaveState.Followers != null)
			{
				int count = mAnimalSaveState.Followers.Count;
				for (int i = 0 ; i < count ; i++)
				{
					Animal follower = mAnimalSaveState.Followers[i];
					if (follower != null)
					{
						if (follower.shouldReactToAttack(being))
						{
							follower.setIdle(AnimationType.Count, 0.0f);
						}
					}
				}
			}
		}

		//--------------------------------------------------------------------------------

		public override bool isSimilar(PhysicalEntity physicalEntity)
		{
			// Animals match only when they have the same entity type and the same alive or dead
			// state; non-animals never match.
			Animal animal = physicalEntity as Animal;

			if (animal == null)
			{
				return false;
			}
			
			if (animal.isAlive() != isAlive())
			{
				return false;
			}
			
			return mSaveState.EntityType.Value == physicalEntity.getEntityType();
		}

		//--------------------------------------------------------------------------------

		public PhysicalEntity getThreat()
		{
			return mAnimalSaveState.Threat.Value;
		}

		//--------------------------------------------------------------------------------

		public override bool canGetPregnant()
		{
			// Pregnancy is limited to domestic animals, regardless of gender in this check.
			return hasAnyFlag(EntityFlags.Domestic);
		}

		//--------------------------------------------------------------------------------

		public GameObject getHumanAnchor()
		{
			return mHumanAnchor;
		}

		//--------------------------------------------------------------------------------

		public override float getWanderPeriod()
		{
			return 60.0f;
		}

		//--------------------------------------------------------------------------------

		public class AnimalSaveState
		{
			/// <summary>
			/// Null until the first link and after removeLinks.
			/// </summary>
			public EntityList<Animal>	Followers;
			/// <summary>
			/// Set by the leader in link and cleared by removeLinks on either side.
			/// </summary>
			public EntityRef<Animal>	Reference;
			public bool					Alpha				= false;

			public float				ReducedRatio		= 0.5f;
			/// <summary>
			/// Advanced in tick for living domestic animals, read by getProductionRatio and
			/// isProductionReady, and reset by produce.
			/// </summary>
			public float				ProductionTimer		= 0.0f;

			/// <summary>
			/// Starting at 0 makes the first danger check due immediately.
			/// </summary>
			public float				NextDangerCheck		= 0.0f;

			/// <summary>
			/// Written by onEscapeThreat and cleared in tick whenever the animal is idle.
			/// </summary>
			public EntityRef<PhysicalEntity>	Threat		= new EntityRef<PhysicalEntity>(null);
		}

		//--------------------------------------------------------------------------------
	}

	//--------------------------------------------------------------------------------
}

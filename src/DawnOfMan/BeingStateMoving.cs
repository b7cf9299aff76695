/*
 * Moves a being toward a point, a terrain reference or an entity, optionally following a leader,
 * and hands control back when it arrives. Each update runs a fixed pipeline. It refreshes the
 * target, ramps speed, chooses a move style (walk, sprint, sneak or swim), plans a navigation path
 * when none exists, and steps along Hermite splines built between path nodes. Reaching the target
 * calls the AI rule or sets the being idle. Target data lives in the derived save state. The path,
 * spline, move style and particles are runtime fields that are rebuilt as needed.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BeingStateMoving : BeingState
	{
		/// <summary>
		/// Links the moving-specific save data into the base save state, so it is stored with the
		/// rest of the state.
		/// </summary>
		public BeingStateMoving() => mSaveState.DerivedState = mMovingSaveState;
		public static BeingStateMoving create (Vector3 position, float targetDistance, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
		{
			var beingState = new BeingStateMoving();
			beingState.initState(position, targetDistance, actionDistance, aiRule, moveFlags, taskParameter);
			return beingState;
		}
		
		public static BeingStateMoving create (TerrainRef terrainRef, float targetDistance, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
		{
			var beingState = new BeingStateMoving();
			beingState.initState(terrainRef, targetDistance, actionDistance, aiRule, moveFlags, taskParameter);
			return beingState;
		}
		
		public static BeingStateMoving create(PhysicalEntity entity, Vector3 position, float targetDistance, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
		{
			var beingState = new BeingStateMoving();
			beingState.initState(entity, position, targetDistance, actionDistance, aiRule, moveFlags, taskParameter);
			return beingState;
		}
		
		public static BeingStateMoving create(PhysicalEntity entity, Being leader, float targetDistance, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter = null)
		{
			var beingState = new BeingStateMoving();
			beingState.initState(entity, leader, targetDistance, actionDistance, aiRule, moveFlags, taskParameter);
			return beingState;
		}
		
		/// <summary>
		/// Every other initState overload ends up here, so the positive target distance check also
		/// covers them. Speed starts at zero and ramps up in updateSpeed once setMoveStyle gives a
		/// target speed. The AI rule reference stays Invalid when aiRule is null.
		/// </summary>
		private void initState (Vector3 position, float targetDistance, float actionDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter)
		{
			if (targetDistance <= 0.0f)
			{
				throw new GameException("Target distance must be greater than 0");
			}
			mMovingSaveState.TargetPosition = position;
			mMovingSaveState.TargetDistance = targetDistance;
			mMovingSaveState.ActionDistance = actionDistance;
			mMovingSaveState.Speed = 0.0f;
			mMovingSaveState.TargetSpeed = 0.0f;
			mMovingSaveState.MoveFlags = moveFlags;
			mMovingSaveState.TaskParameter = new TaskRef(taskParameter);
		
			if (aiRule != null)
			{
				mMovingSaveState.AiRule = new AiRuleRef(aiRule);
			}
		}
		
		/// <summary>
		/// Uses the terrain reference's current position as the target and keeps the reference for
		/// descriptions and for the bank handling in onFirstInit.
		/// </summary>
		private void initState (TerrainRef terrainRef, float targetDistance, float sprintDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter)
		{
			initState(terrainRef.getPosition(), targetDistance, sprintDistance, aiRule, moveFlags, taskParameter);
			mMovingSaveState.TargetTerrainRef = terrainRef;
		}
		
		private void initState (PhysicalEntity entity, Vector3 position, float targetDistance, float sprintDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter)
		{
			initState(position, targetDistance, sprintDistance, aiRule, moveFlags, taskParameter);
			mMovingSaveState.TargetEntity = new EntityRef<PhysicalEntity>(entity);
		}
		
		/// <summary>
		/// Targets the entity's targeting position rather than its pivot. The check is repeated
		/// before the shared initializer so the error can name the entity.
		/// </summary>
		private void initState (PhysicalEntity entity, Being leader, float targetDistance, float sprintDistance, AiRule aiRule, MoveFlags moveFlags, Task taskParameter)
		{
			if (targetDistance <= 0.0f)
			{
				throw new GameException("Target distance must be greater than 0. Targeting: " + entity.getName());
			}
			
			initState(entity.getTargetingPosition(), targetDistance, sprintDistance, aiRule, moveFlags, taskParameter);		
			mMovingSaveState.TargetEntity = new EntityRef<PhysicalEntity>(entity);
			mMovingSaveState.Leader = new EntityRef<Being>(leader);
		}
		
		/// <summary>
		/// Each secondary target is registered as targeted by this being. end unregisters them all.
		/// </summary>
		public override void addSecondaryTarget (PhysicalEntity physicalEntity)
		{
			if (mMovingSaveState.SecondaryTargets == null)
			{
				mMovingSaveState.SecondaryTargets = new EntityList<PhysicalEntity>();
			}
			
			mMovingSaveState.SecondaryTargets.add(physicalEntity);
			physicalEntity.addTargeter(mBeing);
		}
		
		public override EntityList<PhysicalEntity> getSecondaryTargets ()
		{
			return mMovingSaveState.SecondaryTargets;
		}
		
		/// <summary>
		/// A combined mask passes if either flag is set, so stamina and hydration are cached for
		/// both uses. canStartSprinting tolerates null stats, but the sprint and dehydration
		/// branches of updateMovingStyle use these fields directly.
		/// </summary>
		public override void onInit ()
		{
			if (hasMoveFlag(MoveFlags.Sprint | MoveFlags.AbortWhenDehydrated))
			{
				mStamina = mBeing.getStamina();
				mHydration = mBeing.getHydration();
			}
		
			mFlatOrientation = mBeing.hasFlatOrientation();
		}
		
		/// <summary>
		/// Runs once when the state starts. An attached animal switches to pulling, and the target
		/// entity records this being as a targeter; end undoes both.
		/// </summary>
		public override void onFirstInit ()
		{
			Animal animal = mBeing.getAttached<Animal>();
			
			if (animal != null)
			{
				animal.setState(BeingStatePulling.create());
			}
			
			PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
			
			if (targetEntity != null)
			{
				targetEntity.addTargeter(mBeing);
			}
			
			if (mMovingSaveState.TargetTerrainRef is BankRef)
			{
				// If banks are targeted, get closest point on the shore NOT under water.
				const float RIVER_WADE_DISTANCE = 5f;
				// Takes a point 5 units from the bank toward the being. For example, a bank at the
				// origin and a being at (20,0,0) give (5,0,0). The nearest shallow water node to
				// that point becomes the target.
				var waterPos = mMovingSaveState.TargetTerrainRef.getPosition() + (mBeing.getPosition() - mMovingSaveState.TargetTerrainRef.getPosition()).normalized * RIVER_WADE_DISTANCE;
				mMovingSaveState.TargetPosition = EntityManager.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(waterPos, NodeFlags.ShallowWater).getPosition();
			}
		}
		
		/// <summary>
		/// Does nothing unless the style actually changes, so the looping animation is not
		/// restarted each frame. The target speed is recomputed because getMoveSpeed depends on the
		/// style.
		/// </summary>
		private void setMoveStyle (MoveStyle moveStyle)
		{
			if (moveStyle != mMoveStyle)
			{
				mMoveStyle = moveStyle;
				
				AnimationType animationType = AnimationType.Count;
				
				switch (mMoveStyle)
				{
					case MoveStyle.Walk:		
						animationType = mBeing.getMovingAnimation();
						break;
				
					case MoveStyle.Sprint:	
						if (mBeing.containsAny(EntityFlags.Tool))
						{
							animationType = AnimationType.SprintingWeapon;
							// This cast assumes that any being holding a Tool-flagged entity is a
							// Human.
							var idleAttackingHuman = (Human) mBeing;
							
							// Human should be holding a tool when running with a weapon.
							if (!idleAttackingHuman.anyToolProps())
							{
								idleAttackingHuman.setAutoToolProp();
							}
						}
						else
						{
							animationType = AnimationType.Sprinting;
						}
						break;
						
					case MoveStyle.Sneak:
						animationType = AnimationType.Sneaking;
						break;
							
					case MoveStyle.Swim:
						animationType = AnimationType.Swimming;
						if (mBeing.getActiveProp() != null)
						{
							animationType = AnimationType.SwimmingCarrying;
						}
						break;
				}
				
				AnimationFlags animationFlags = hasMoveFlag(MoveFlags.RandomizeAnimation) ? AnimationFlags.Randomize : AnimationFlags.None;
				mBeing.playAnimation(animationType, WrapMode.Loop, 0.4f, animationFlags);
				mMovingSaveState.TargetSpeed = getMoveSpeed();
			}
		}
		
		/// <summary>
		/// Restarts the walk loop, for example after the being's moving animation has changed. It
		/// has no effect in the other styles.
		/// </summary>
		public void resetWalkAnimation ()
		{
			if (mMoveStyle == MoveStyle.Walk)
			{
				mBeing.playAnimation(mBeing.getMovingAnimation(), WrapMode.Loop, 0.4f, AnimationFlags.None);
			}
		}
		
		/// <summary>
		/// Creates at most one ripple effect. updateWaterParticles keeps it at the water surface
		/// while moving, and stopWaterParticles fades it out.
		/// </summary>
		private void startWaterParticles ()
		{
			if (mWaterParticles == null)
			{
				mWaterParticles = ParticleManager.CurrentInstance.create(GlobalResources.getParticles(GlobalParticles.WaterRipples), getParticlePosition(), ParticleTimeScale.Full, mBeing.getName() + " (" + mBeing.getId() + ")");
			}
		}
		
		private void stopWaterParticles ()
		{
			if (mWaterParticles != null)
			{
				mWaterParticles.stop(0.5f);
				mWaterParticles = null;
			}
		}
		
		/// <summary>
		/// Releases what this state registered: the primary and secondary targeter entries, the
		/// ripples, and the pulling animal, which goes idle if still alive. Clearing the references
		/// keeps a second end from removing the targeters again.
		/// </summary>
		public override void end ()
		{
			base.end();
			PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
			
			if (targetEntity != null)
			{
				targetEntity.removeTargeter(mBeing);
				mMovingSaveState.TargetEntity.Value = null;
			}
		
			if (mMovingSaveState.SecondaryTargets != null)
			{
				int count = mMovingSaveState.SecondaryTargets.Count;
			
				for (int i = 0 ; i < count ; ++i)
				{
					var physicalEntity = mMovingSaveState.SecondaryTargets[i];
					
					if (physicalEntity != null)
					{
						physicalEntity.removeTargeter(mBeing);
					}
				}
				
				mMovingSaveState.SecondaryTargets = null;
			}
		
			stopWaterParticles();
			
			Animal animal = mBeing.getAttached<Animal>();
			
			if (animal != null && animal.isAlive())
			{
				animal.setState(BeingStateIdle.create());
			}
		}
		
		/// <summary>
		/// If the first path node has become inactive outside unblock mode, the being goes idle.
		/// Otherwise the order matters: the target is refreshed before updatePath so a path
		/// discarded by updateTarget is replanned this frame. updateMovingStyle returning false
		/// means the being was already set idle. When moveAlongPath fails, the being still
		/// completes if it is within target distance.
		/// </summary>
		public override void update (float timeStep)
		{
			if (isNodeBlocked())
			{
				mBeing.setIdle(AnimationType.Count);
			}
			else
			{
				updateWaterParticles();
				updateSpeed(timeStep);
				updateTarget();
			
				if (updateMovingStyle(timeStep))
				{
					updatePath();
				
					if (isPathBlocked())
					{
						mBeing.setBlocked();
					}
					else
					{
						if (moveAlongPath(timeStep))
						{
							checkTarget();
						}
						else
						{
							if (!checkTarget())
							{
								mBeing.setIdle(AnimationType.Count);
							}
						}
					}

					// idle behaviour if the being got out the desired node position (but still active)
					if (mBeing != null && mPath != null &&
					    mPath.getNodeCount() == 0 && mPath.getStatus() == NavigationPath.Status.Partial)
					{
						mPath = null;
						mNextSpline = null;
						mBeing.setIdle(AnimationType.Count);
					}
				}
			}
		}
		
		/// <summary>
		/// Target speed is refreshed every tick because efficiency and carried load can change
		/// mid-move. Carrying a Heavy resource drains morale by timeStep/600, so 600 seconds of
		/// ticks drain one whole unit.
		/// </summary>
		public override void tick (float timeStep)
		{
			mMovingSaveState.TargetSpeed = getMoveSpeed();
			
			if (mBeing.findResource(EntityFlags.Heavy) != null)
			{
				var human = (Human) mBeing;
				human.getMorale().decay(timeStep / 600.0f);
			}
		
			mMovingSaveState.Time += timeStep;

			// DontPursue gives up once ticks have accumulated more than 20 seconds, reached or
			// not.
			if (hasMoveFlag(MoveFlags.DontPursue))
			{
				if (mMovingSaveState.Time > PursuitTime)
				{
					mBeing.setIdle(AnimationType.Count);
					return;
				}
			}
			
			var attachedEntity = mBeing.getAttachedEntity();
			
			// A human dragging a VeryHeavy entity drops everything as soon as it needs to drink,
			// eat or shelter.
			if (attachedEntity != null && attachedEntity.hasAnyFlag(EntityFlags.VeryHeavy))
			{
				var attacher = (Human)mBeing;
				
				if (attacher.hasToDrink() || attacher.hasToEat() || attacher.hasToShelter())
				{
					attacher.detachAll();
					attacher.setIdle(AnimationType.Count);
				}
			}
		}
		
		private bool isPathBlocked ()
		{
			return mPath != null && mPath.getStatus() == NavigationPath.Status.Blocked;
		}
		
		/// <summary>
		/// Checks only the next node on the path. Unblock mode lets a being walk off inactive
		/// nodes.
		/// </summary>
		private bool isNodeBlocked ()
		{
			if (mPath != null && mPath.anyNodes())
			{
				return !mPath.getFirstNode().isActive() && !mPath.hasAnyFlag(PathingFlags.UnblockMode);
			}
			return false;
		}
		
		private void updateWaterParticles ()
		{
			if (mWaterParticles != null)
			{
				mWaterParticles.setPosition(getParticlePosition());
			}
		}
		
		/// <summary>
		/// Moves speed toward the target speed by at most 10 units per second of timeStep, then
		/// snaps. For example, from 0 to a target of 3 at timeStep 0.1, speed reaches 1, 2 and then
		/// 3.
		/// </summary>
		private void updateSpeed (float timeStep)
		{
			float deltaSpeed = mMovingSaveState.TargetSpeed - mMovingSaveState.Speed;
			float maxDeltaSpeed = timeStep * RecalculatePathTargetDistance;
		
			if (Mathf.Abs(deltaSpeed) <= maxDeltaSpeed)
			{
				mMovingSaveState.Speed = mMovingSaveState.TargetSpeed;
			}
			else
			{
				mMovingSaveState.Speed += Mathf.Sign(deltaSpeed) * maxDeltaSpeed;
			}
		}
		
		/// <summary>
		/// Only mobile targets are followed. Their position is re-read every frame, and the path is
		/// dropped, which forces a replan, once the path's end is more than 10 units from the
		/// target. If the being is within 5 units of the target (squared 25) or the path has no
		/// nodes left, the limit drops to 0.5 units.
		/// </summary>
		private void updateTarget ()
		{
			const float closeRange = 25.0f;
			PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
		
			if (targetEntity != null && targetEntity.isMobile())
			{
				mMovingSaveState.TargetPosition = targetEntity.getTargetingPosition();
				
				if (mPath != null)
				{
					float sqrTargetDelta = (mPath.getTargetPosition() - mMovingSaveState.TargetPosition).sqrMagnitude;
					float sqrEntityDelta = (mBeing.getPosition() - targetEntity.getPosition()).sqrMagnitude;
					var recalculatePathRange = SqrRecalculatePathTargetDistance;
					
					if (sqrEntityDelta < closeRange || !mPath.anyNodes())
					{
						recalculatePathRange = SqrRecalculatePathTargetDistanceClose;
					}

					if (sqrTargetDelta > recalculatePathRange)
					{
						mPath = null;
					}
				}
			}
		}
	
		/// <summary>
		/// Returns false when the move was aborted and the being set idle; update then skips
		/// pathing and movement. Style changes happen only while the Sprint flag is set, apart from
		/// Swim, which is handled by the path code.
		/// </summary>
		private bool updateMovingStyle (float timeStep)
		{
			float sqrDistance = (mBeing.getPosition() - mMovingSaveState.TargetPosition).sqrMagnitude;

			if (hasMoveFlag(MoveFlags.Sprint))
			{				
				if (mMoveStyle == MoveStyle.Walk)
				{
					// Handle starting sprinting and sneaking
					float sprintDistance = mMovingSaveState.ActionDistance;
					
					if (sprintDistance > 0.0f)
					{
						var targetEntityBeing = mMovingSaveState.TargetEntity.Value as Being;
						
						if (targetEntityBeing != null && targetEntityBeing.isSprinting())
						{
							sprintDistance *= 2.0f;
						}
					
						bool isSprintDistance = sqrDistance < sprintDistance * sprintDistance;
						bool canStartSprinting = this.canStartSprinting();
					
						if (targetEntityBeing == null)
						{
							if (isSprintDistance)
							{
								if (canStartSprinting)
								{
									setMoveStyle(MoveStyle.Sprint);
								}
							}
						}
						else
						{
							Being leader = mMovingSaveState.Leader.Value;
						
							if (isSprintDistance)
							{
								if (hasMoveFlag(MoveFlags.Sneak))
								{
									// Sneaking is chosen only against a stationary target more
									// than 5 units away; a moving or very close target triggers a
									// sprint instead.
									if (targetEntityBeing.isMoving() || sqrDistance < SqrMinSneakDistance)
									{
										if (canStartSprinting)
										{
											setMoveStyle(MoveStyle.Sprint);
										}
									}
									else
									{
										setMoveStyle(MoveStyle.Sneak);
									}
								}
								else
								{
									if (canStartSprinting)
									{
										setMoveStyle(MoveStyle.Sprint);
									}
								}
							}
						}
					}
				}
				
				if (mMoveStyle == MoveStyle.Sneak)
				{
					// Sneaking ends, returning to walk, once the being is more than 1 unit outside
					// the action distance.
					float sneakDistance = mMovingSaveState.ActionDistance + 1.0f;
					
					if (sqrDistance > sneakDistance * sneakDistance)
					{
						setMoveStyle(MoveStyle.Walk);
					}
				}
				
				if (mMoveStyle == MoveStyle.Sprint)
				{
					// Handle stamina decay
					if (mStamina.decay(timeStep / mBeing.getStaminaTime()))
					{
						mBeing.setIdle(AnimationType.Count);
						return false;
					}
				}
			}
			
			if (hasMoveFlag(MoveFlags.AbortWhenDehydrated))
			{
				if (mHydration.getValue() <= TargetDistance)
				{
					mBeing.setIdle(AnimationType.Count);
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Sprinting needs a stamina value of at least 0.25 and, when hydration is tracked,
		/// hydration of at least 0.1. With no cached stamina, sprinting is always allowed.
		/// </summary>
		private bool canStartSprinting ()
		{
			var canStartSprinting = true;
			
			if (mStamina != null)
			{
				if (mStamina.getValue() < SqrRecalculatePathTargetDistanceClose)
				{
					canStartSprinting = false;
				}
				else if (mHydration != null && mHydration.getValue() < TargetDistance)
				{
					canStartSprinting = false;
				}
			}
			
			return canStartSprinting;
		}
		
		/// <summary>
		/// Plans only when no path exists; updateTarget, setTarget and the partial-path cleanup in
		/// update trigger a replan by nulling mPath. Non-humans get FastMode. Unblock mode is
		/// requested after a recent block when the nearest active node has color index -1. Swimming
		/// is forbidden when the flag is set or the being carries heavy items or drags an
		/// attachment.
		/// </summary>
		private void updatePath ()
		{
			if (mPath == null)
			{
				var pathFlags = PathingFlags.None;

				if (!(mBeing is Human))
				{
					pathFlags |= PathingFlags.FastMode;
				}
				
				if (mBeing.wasBlockedRecently())
				{
					var startNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestActiveNode(mBeing.getPosition());
					
					if (startNode != null && startNode.getColorIndex() == -1)
					{
						pathFlags |= PathingFlags.UnblockMode;
					}
				}
				
				if (hasMoveFlag(MoveFlags.NoSwimming) || mBeing.findItem(EntityFlags.Heavy) != null || mBeing.getAttachedEntity() != null)
				{
					pathFlags |= PathingFlags.NoSwimming;
				}
				
				NavigationNode targetNode = null;
				PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
				
				// Mobile targets path to their own nearest active node. A warning is shown when
				// that node is more than 20 units from the target position.
				if (targetEntity != null && targetEntity.isMobile())
				{
					var entityNode = targetEntity.getNearestActiveNode();
					
					targetNode = entityNode;
					
					float distance = Vector3.Distance(mMovingSaveState.TargetPosition, targetNode.getPosition());
					if (distance > 20)
					{
						ErrorManager.visualWarning("Distance to target node is too big: " + distance.ToString("n2") + ",  " + mBeing + " -> (" + targetEntity + " " + targetEntity.getId() + ") position: " + mMovingSaveState.TargetPosition + ", target parent: " + targetEntity.getParent(), 120.0f);
					}
				}
				
				mPath = EntityManager.CurrentInstance.getNavigationGraph().calculatePath(mBeing.getName(), mBeing.getPosition(), mBeing.getNearestActiveNode(), mMovingSaveState.TargetPosition, targetNode, pathFlags);
				
				// Defaulting to walk ensures that beings that ran into a river with Sprint will stop
				// anyways this should be a rare scenario, if you are sprinting into a lake well, you deserve to
				// stop. Otherwise the else if will help with the clause where a being is in a bridge and is
				// non-sprinting.
				if (isInDeepWater())
				{
					setMoveStyle(MoveStyle.Swim);
				}
				else if (mMoveStyle != MoveStyle.Sprint)
				{
					setMoveStyle(MoveStyle.Walk);
				}
			}
		}
		
		/// <summary>
		/// A being whose nearest active node is a bridge is never in deep water, even above
		/// Water-flagged terrain.
		/// </summary>
		private bool isInDeepWater ()
		{
			if (mBeing.getNearestActiveNode().hasAnyFlag(NodeFlags.Bridge))
			{
				return false;
			}
		
			const NodeFlags NodeFilter = NodeFlags.Water;
			var node = EntityManager.CurrentInstance.getNavigationGraph().getNode(mBeing.getPosition());
			return node != null && node.hasAnyFlag(NodeFilter);
		}
	
		/// <summary>
		/// Prefers the AI rule's own text. Otherwise it describes the target as a resource, a live
		/// animal, any other entity, a terrain reference or, failing all of these, plain movement.
		/// </summary>
		public override string getDescription ()
		{
			var rule = mMovingSaveState.AiRule.getValue(mBeing);

			if (rule != null)
			{
				var ruledDescription = rule.getDescription();
				if (ruledDescription != null)
				{
					return ruledDescription;
				}
			}
			
			PhysicalEntity targetEntity = getTargetEntity();
		
			if (targetEntity != null)
			{
				if (targetEntity is Resource)
				{
					return StringList.get("description_going_resource", targetEntity.getName());
				}
				
				var targetAnimal = targetEntity as Animal;
				
				if (targetAnimal != null && targetAnimal.isAlive())
				{
					return StringList.get("description_going_animal", targetEntity.getName());
				}
				
				return StringList.get("description_going_entity", targetEntity.getName());
			}
			else if (mMovingSaveState.TargetTerrainRef != null)
			{
				return StringList.get("description_going_entity", mMovingSaveState.TargetTerrainRef.getName());
			}
			
			return StringList.get("description_moving");
		}
		
		/// <summary>
		/// Returns false only when a new spline could not be built. While the path is still being
		/// computed, the being stands still and true is returned.
		/// </summary>
		private bool moveAlongPath (float timeStep)
		{
			if (mNextSpline == null)
			{
				if (mPath != null && mPath.isComputed())
				{
					if (!calculateSpline())
					{
						return false;
					}
				}
			}
			
			if (mNextSpline != null)
			{
				Vector3 tangent = mNextSpline.calculateTangent(mT);
				Vector3 position = mNextSpline.calculatePosition(mT);
				
				// Flat orientation zeroes the vertical part of the facing direction, so the being
				// does not tilt on slopes. It applies only while a path exists.
				if (mFlatOrientation && mPath != null)
				{
					tangent.y = 0.0f;
				}
				
				Vector3 normalizedTangent = tangent.normalized;
		
				if (isSwimming())
				{
					float waterHeight = TerrainManager.CurrentInstance.getWaterHeight();
		
					// When swimming below the water surface, height blends from the current height
					// up to the water surface over the spline.
					if (position.y < waterHeight)
					{
						position.y = Mathf.Lerp(mBeing.getPosition().y, waterHeight, mT);
					}
				}
		
				mBeing.setTransform(position, normalizedTangent);
				// Dividing by the spline's linear length turns speed into a parameter step. For
				// example, speed 2 at timeStep 0.1 on a 4-unit spline advances mT by 0.05.
				mT += mMovingSaveState.Speed * timeStep * mSplineLengthInv;
				
				if (mT >= 1.0f)
				{
					mNextSpline = null;
					nextPathNode();
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Compares horizontal distance only, so a target above or below still counts as reached.
		/// </summary>
		private bool checkTarget ()
		{
			float targetDistance = mMovingSaveState.TargetDistance;
			Vector3 delta = mMovingSaveState.TargetPosition - mBeing.getPosition();
			delta.y = 0.0f;
		
			if (delta.sqrMagnitude < targetDistance * targetDistance)
			{
				onTargetReached();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Called when a spline finishes. The node just reached becomes the nearest active node.
		/// The next node then decides the ripples (any water) and switching between swim and walk
		/// (deep water only). Walk and sprint both switch to swim, and leaving deep water always
		/// returns to walk.
		/// </summary>
		private void nextPathNode ()
		{	
			if (mPath != null && mPath.anyNodes())
			{	
				mBeing.setNearestActiveNode(mPath.getFirstNode());	
				mPath.popNode();
				
				if (mPath.anyNodes())
				{
					if (mPath.getFirstNode().hasAnyFlag(NodeFlags.Water | NodeFlags.ShallowWater))
					{
						startWaterParticles();
					}
					else
					{
						stopWaterParticles();
					}
					
					bool isDeepWaterNode = mPath.getFirstNode().hasAnyFlag(NodeFlags.Water);
					
					if (isDeepWaterNode)
					{
						if (mMoveStyle == MoveStyle.Walk || mMoveStyle == MoveStyle.Sprint)
						{
							setMoveStyle(MoveStyle.Swim);
						}
					}
					
					mFlatOrientation = mBeing.hasFlatOrientation() || isSwimming();
					
					if (!isDeepWaterNode && mMoveStyle == MoveStyle.Swim)
					{
						setMoveStyle(MoveStyle.Walk);
					}
				}
			}
		}
		
		/// <summary>
		/// Builds one Hermite segment from the being to the next node, heading toward the node
		/// after it. With one node left it heads toward the path target; with none it ends at the
		/// target and continues straight. A first node within 0.1 units is skipped. Segments whose
		/// horizontal length is below 0.01 or above 8 units are rejected, and so are those whose
		/// next point nearly coincides with the end.
		/// </summary>
		private bool calculateSpline ()
		{
			Vector3 beingPosition = mBeing.getPosition();
		
			if (mPath.anyNodes())
			{
				if ((mPath.getFirstNode().getPosition() - mBeing.getPosition()).sqrMagnitude < MinSplineLength)
				{
					mPath.popNode();
				}
			}

			Vector3 splinePosition;
			Vector3 nextPosition;
			int nodeCount = mPath.getNodeCount();
			if (nodeCount >= 2)
			{
				splinePosition = mPath.getFirstPosition();
				nextPosition = mPath.getPositions()[1];
			}
			else if (nodeCount == 1)
			{
				splinePosition = mPath.getFirstPosition();
				nextPosition = mPath.getTargetPosition();
			}
			else
			{
				splinePosition = mPath.getTargetPosition();
				nextPosition = mPath.getTargetPosition() + splinePosition - beingPosition;
			}
			
			if (mPath.anyNodes())
			{
				mBeing.setNearestActiveNode(mPath.getFirstNode());
			}
			else
			{
				mBeing.setNearestActiveNode(mPath.getTargetNode());
			}
			
			float splineDistance = Vector3.Distance(splinePosition.flatten(), beingPosition.flatten());
			
			// We can end up with two insanely close nodes (due to rounding errors), so lets check distance there.
			if (Vector3.Distance(nextPosition, splinePosition) < MinSplineLength)
			{
				return false;
			}
			
			if (splineDistance < MinSplineLength || splineDistance > MaxSplineLength)
			{
				return false;
			}
			
			// Tangent magnitudes are capped at 4 units to limit overshoot on long segments.
			var splineLength = Mathf.Min(4.0f, splineDistance);
			var splinePoint = (splinePosition - beingPosition).normalized * splineLength;
			var endPoint = (nextPosition - splinePosition).normalized * splineLength;
			
			mNextSpline = new HermiteSpline(beingPosition, splinePosition, splinePoint, endPoint);
			// Carries the leftover parameter from the finished spline. For example, mT 1.2 starts
			// the new one at 0.2; the first spline starts at 0.
			mT = Mathf.Clamp01(mT - 1.0f);
			
			mSplineLengthInv = 1.0f / mNextSpline.getLinearLength();
			
			return true;
		}
	
		/// <summary>
		/// Walk and sprint scale with efficiency: factor = 0.5 + 0.5 × efficiency. For example, 0.6
		/// gives 0.8, halved to 0.4 when carrying Heavy items. A transport holding VeryHeavy cargo
		/// multiplies by a table entry indexed by attachment count minus one, so one attachment
		/// gives 0.035. Swim and sneak ignore these factors and use half the base move speed.
		/// </summary>
		private float getMoveSpeed ()
		{
			float efficiency = mBeing.getEfficiencyRatio();
			float efficiencyFactor = 0.5f + efficiency * 0.5f;
			
			if (mBeing.containsAny(EntityFlags.Heavy))
			{
				efficiencyFactor *= 0.5f;
			}
		
			// If a transport is attached, check for any VeryHeavy entities
			var transport = mBeing.getAttached<Transport>();

			if (transport != null)
			{
				if (transport.containsAny(EntityFlags.VeryHeavy))
				{
					efficiencyFactor *= VeryHeavySpeeds[transport.getAttachmentCount() - 1];
				}
			}

			switch (mMoveStyle)
			{
				case MoveStyle.Sprint:	
					return efficiencyFactor * mBeing.getSprintSpeed();
				
				case MoveStyle.Swim:
				case MoveStyle.Sneak:
					return mBeing.getMoveSpeed() * 0.5f;
				
				default:
					return efficiencyFactor * mBeing.getMoveSpeed();
			}
		}
		
		public override NavigationPath getNavigationPath ()
		{
			return mPath;
		}
		
		public override HermiteSpline getSpline ()
		{
			return mNextSpline;
		}
		
		/// <summary>
		/// Returns the planned path's end, which can differ from the requested target position, and
		/// falls back to the base state when no path exists.
		/// </summary>
		public override Vector3 getTargetPosition ()
		{
			if (mPath != null)
			{
				return mPath.getTargetPosition();
			}
			return base.getTargetPosition();
		}
		
		public override PhysicalEntity getTargetEntity ()
		{
			return mMovingSaveState.TargetEntity.Value;
		}
		
		public override TerrainRef getTargetTerrainRef ()
		{
			return mMovingSaveState.TargetTerrainRef;
		}
		
		public override Task getTaskParameter ()
		{
			return mMovingSaveState.TaskParameter.Value;
		}
		
		/// <summary>
		/// Stops the being instantly; updateSpeed then ramps it back up.
		/// </summary>
		public void hit ()
		{
			mMovingSaveState.Speed = 0;
		}
		
		/// <summary>
		/// A swimming being that reaches a mobile target is redirected to shore instead of
		/// finishing, and that redirect drops the entity target. Otherwise the AI rule handles
		/// arrival, or the being goes idle.
		/// </summary>
		private void onTargetReached ()
		{
			PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
		
			if (targetEntity != null && isSwimming() && targetEntity.isMobile())
			{
				goToShore(targetEntity);
			}
			else
			{
				AiRule rule = mMovingSaveState.AiRule.getValue(mBeing);
			
				if (rule != null)
				{
					rule.onTarget(mBeing);
				}
				else
				{
					mBeing.setIdle(AnimationType.Count);
				}
			}
		}
		
		/// <summary>
		/// Retargets to the shallow water node nearest the target entity with a 0.25 reach. If no
		/// node is found, or the node is within 0.5 units, the being simply goes idle.
		/// </summary>
		public void goToShore (PhysicalEntity targetEntity)
		{
			var nearestNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(targetEntity.getPosition(), NodeFlags.ShallowWater);
						
			if (nearestNode != null && Vector3.Distance(nearestNode.getPosition(), mBeing.getPosition()) > 0.5f)
			{
				setTarget(nearestNode.getPosition(), SqrRecalculatePathTargetDistanceClose);
			}
			else
			{
				mBeing.setIdle(AnimationType.Count);
			}
		}
		
		public override bool isSwimming ()
		{
			return mMoveStyle == MoveStyle.Swim;
		}
		
		public override bool isConcealed ()
		{
			return mMoveStyle == MoveStyle.Swim || mMoveStyle == MoveStyle.Sneak;
		}
		
		public override Vector3 getVelocity ()
		{
			return mBeing.getDirection() * mMovingSaveState.Speed;
		}
		
		public override bool isSprinting ()
		{
			return mMoveStyle == MoveStyle.Sprint;
		}
		
		public override bool isMoving ()
		{
			return true;
		}
		
		private Vector3 getParticlePosition ()
		{
			var particlePosition = mBeing.getPosition();
			particlePosition.y = TerrainManager.CurrentInstance.getWaterHeight() + 0.05f;
			return particlePosition;
		}
		
		private bool hasMoveFlag (MoveFlags moveFlag)
		{
			return (mMovingSaveState.MoveFlags & moveFlag) != 0;
		}
		
		public override bool isFinalizingTask ()
		{
			return mMovingSaveState.AiRule.getValue(mBeing) is AiRuleTaskFinalize;
		}
		
		/// <summary>
		/// Clearing the path and spline forces a fresh plan on the next update. The entity target
		/// and its targeter entry are dropped, so later arrivals go through the AI rule.
		/// </summary>
		private void setTarget (Vector3 position, float distance)
		{
			mMovingSaveState.TargetPosition = position;
			mMovingSaveState.TargetTerrainRef = null;
			mMovingSaveState.TargetDistance = distance;
			mPath = null;
			mNextSpline = null;
			
			PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
			if (targetEntity != null)
			{
				targetEntity.removeTargeter(mBeing);
				mMovingSaveState.TargetEntity.Value = null;
			}
		}
		
		/// <summary>
		/// Reacts only to hostile, active, operational attackers that the being can see. A walking
		/// being able to sprint reacts within 30 units. A human also reacts when the attacker is
		/// within melee range of its fighting tool or within range of its hunting tool.
		/// </summary>
		public override bool shouldReactToAttack (PhysicalEntity attacker)
		{
			if (attacker.isActive() && attacker.isOperational() && attacker.getTeam() != mBeing.getTeam())
			{
				if (!mBeing.canSee(attacker))
				{
					return false;
				}

				if (mMoveStyle == MoveStyle.Walk && canStartSprinting())
				{
					const float ReactivityDistance = 30;
					
					if (attacker != null && attacker.distance(mBeing) < ReactivityDistance)
					{
						return true;
					}
				}
				
				var human = mBeing as Human;

				if (human != null)
				{
					var fightType = mBeing.findToolType(ResourceAttribute.Fighting);
		
					if (fightType != null)
					{
						if (Vector3.Distance(human.getPosition(), attacker.getPosition()) < human.getMeleeAttackRange(attacker, fightType))
						{
							return true;
						}
					}
					
					var huntType = mBeing.findToolType(ResourceAttribute.Hunting);

					if (huntType != null)
					{
						if (Vector3.Distance(human.getPosition(), attacker.getPosition()) < huntType.getRange(ResourceAttribute.Hunting))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
		
		public override bool isUnproductive ()
		{	
			return mMovingSaveState.AiRule.getValue(mBeing) is AiRuleWander;
		}

		public float getEntityUnblockRadius (PhysicalEntity physicalEntity)
		{
			return physicalEntity.getMinHalfSize() + 1.0f;
		}
		
		public override bool areTasksAllowed ()
		{
			AiRule rule = mMovingSaveState.AiRule.getValue(mBeing);
			if (rule != null)
			{
				return rule.areTasksAllowed();
			}
			return true;
		}
		
		/// <summary>
		/// Target and speed data stored as the derived part of the being's save state. Path, spline
		/// and particles are not stored here and are rebuilt after loading.
		/// </summary>
		private class MovingSaveState
		{
			public EntityRef<PhysicalEntity> TargetEntity;
			public EntityList<PhysicalEntity> SecondaryTargets;
			public EntityRef<Being> Leader;

			public TerrainRef TargetTerrainRef;
			public Vector3 TargetPosition;
			public float TargetDistance;
			public float ActionDistance;
			public float Speed;
			public float TargetSpeed;
			
			public AiRuleRef AiRule = AiRuleRef.Invalid;
			public MoveFlags MoveFlags = MoveFlags.None;
			public TaskRef TaskParameter = new TaskRef(null);
			
			/// <summary>
			/// Seconds of ticks spent in this state, compared with PursuitTime for DontPursue
			/// moves.
			/// </summary>
			public float Time = 0.0f;
		}
		
		private MovingSaveState mMovingSaveState = new MovingSaveState();

		private ParticleWrapper mWaterParticles;
		/// <summary>
		/// Starts as Count, which matches none of the real styles, so the first setMoveStyle call
		/// always applies.
		/// </summary>
		private MoveStyle mMoveStyle = MoveStyle.Count;
		private NavigationPath mPath;
		private HermiteSpline mNextSpline;
		/// <summary>
		/// Parameter along mNextSpline, from 0 to 1. Values at or above 1 end the segment, and the
		/// overshoot carries into the next one.
		/// </summary>
		private float mT;
		private float mSplineLengthInv;
		private Stat mStamina;
		private Stat mHydration;
		private bool mFlatOrientation;

		/// <summary>
		/// Speed multipliers for a transport carrying VeryHeavy cargo, indexed by attachment count
		/// minus one.
		/// </summary>
		private static readonly float[] VeryHeavySpeeds = {0.035f, 0.075f, 0.125f, 0.2f, 0.25f};

		public const float MaxNodeSeparation = 3.0f;
		public const float SqrMaxNodeSeparation = MaxNodeSeparation * MaxNodeSeparation;
		public const float TargetDistance = 0.1f;
		
		public const float RecalculatePathTargetDistance = 10.0f;
		public const float RecalculatePathTargetDistanceClose = 0.5f;
		public const float RecalculatePathCloseDistance = 5.0f;
		public const float SqrRecalculatePathTargetDistance = RecalculatePathTargetDistance * RecalculatePathTargetDistance;
		public const float SqrRecalculatePathTargetDistanceClose = RecalculatePathTargetDistanceClose * RecalculatePathTargetDistanceClose;
		public const float SqrRecalculatePathCloseDistance = RecalculatePathCloseDistance * RecalculatePathCloseDistance;
		
		private const float MinSplineLength = 0.01f;
		private const float MaxSplineLength = 8.0f;
		private const float MinSneakDistance = 5.0f;
		private const float SqrMinSneakDistance = MinSneakDistance * MinSneakDistance;
		private const float PursuitTime = 20.0f;
	}
}

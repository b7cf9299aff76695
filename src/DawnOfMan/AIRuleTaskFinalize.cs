/*
 * Moves a human with a task to the task target and starts the task's state when they arrive. When
 * the task can be finalized, run either sends the human first to an empty transport near the
 * route, or drops heavy items and transport. It then sets the tool or active prop and calls
 * goTarget, which picks among a structure target, another entity, a terrain reference or the bare
 * task position. onTarget attaches a reached transport and continues, or checks arrival and tool
 * before creating the task state, clearing the task on any mismatch. mTasksTypes can limit the
 * rule to direct tasks and changes its id.
 */
using UnityEngine;

namespace DawnOfMan {
	public class AiRuleTaskFinalize : AiRule {

		/// <summary>
		/// TaskType.All accepts every task; any other value limits run to direct tasks.
		/// </summary>
		private TaskType mTasksTypes = TaskType.All;

		public AiRuleTaskFinalize(TaskType tasksTypes = TaskType.All) {
			mTasksTypes = tasksTypes;
		}

		public override bool run(Being being) {
			Human human = being as Human;
			if (human != null) {
				Task task = human.getTask();
				if (task != null) {
					if (mTasksTypes == TaskType.All || task.isDirect()) {
						if (task.canFinalize(human)) {
							if (task.canFinalizeWithTransport()) {
								// Keeps any transport, unlike the else branch, which drops it too.
								human.dropHeavyItemsOnly();
								// Go find a transport
								if (human.getAttachedEntity() == null) {
									Transport transport = EntityManager.CurrentInstance.findEmptyTransport(human, human.getPosition(), task.getPosition(), GameplayConstants.TansportSearchRadius);
									if (transport != null) {
										// On arrival onTarget finds this transport as its target,
										// attaches it and then calls goTarget.
										human.goTo(transport, this, task);
										return true;
									}
								}
							} else {
								human.dropHeavyItemsAndTransport();
							}
							// Has task and not heavily carrying items, go for it..
							ResourceAttribute resourceAttribute = task.getAttribute();
							// Count means the task needs no tool.
							if (resourceAttribute != ResourceAttribute.Count) {
								ResourceType resourceType = human.findToolType(resourceAttribute);
								human.setToolProp(resourceType);
							} else {
								human.setActiveProp();
							}
							goTarget(human);
							return true;
						}
					}
				}
			}
			return false;
		}

		private void goTarget(Human human) {
			Task task = human.getTask();
			float targetDistance = task.getTargetDistance(human);
			PhysicalEntity targetEntity = task.getTargetEntity();
			TerrainRef terrainRef = task.getTargetTerrainRef();
			if (targetEntity != null) {
				Structure structure = targetEntity as Structure;
				if (structure != null) {
					// Structures get a dynamic targeting position computed from the human's
					// current position; other entities are passed the task's getNextPerformer
					// result instead.
					human.actionTo(structure, structure.getDynamicTargetingPosition(human.getPosition()), targetDistance, task.getActionDistance(), this, task.getMoveFlags(), task);
				} else {
					human.actionTo(targetEntity, task.getNextPerformer(human), targetDistance, task.getActionDistance(), this, task.getMoveFlags(), task);
				}
			} else if (terrainRef != null && !terrainRef.isDestroyed()) {
				human.goTo(terrainRef, targetDistance, this, task);
			} else {
				human.actionTo(task.getPosition(), targetDistance, task.getActionDistance(), this, task.getMoveFlags(), task);
			}
		}

		public override void onTarget(Being being) {
			Human human = (Human)being;
			Task taskParameter = human.getTaskParameter();
			if (taskParameter != null && taskParameter == human.getTask() && !taskParameter.isDestroyed()) {
				Transport targetTransport = being.getTargetEntity() as Transport;
				PhysicalEntity taskTarget = taskParameter.getTargetEntity();
				// Transport is optional
				if (targetTransport != null && taskTarget != targetTransport) {
					// If the transport can no longer take a human, the human still continues to
					// the task target without it.
					if (targetTransport.canAttachHuman()) {
						if (human.getAttachedEntity() != null) {
							throw new MeldeMex.GameException("Trying to attach " + targetTransport + " to " + human + ", but already has " + human.getAttachedEntity() + " attached, task: " + taskParameter + ", target: " + taskParameter.getTargetEntity());
						}
						targetTransport.attachHuman(human);
					}
					goTarget(human);
				} else {
					if (hasReachedTarget(human, taskParameter)) {
						ResourceAttribute resourceAttribute = taskParameter.getAttribute();
						// A task needing a tool is cleared here if the human has no tool with that
						// attribute.
						if (resourceAttribute == ResourceAttribute.Count || human.getToolsAttribute(resourceAttribute) > 0) {
							being.setState(taskParameter.createState());
						} else {
							human.clearTask();
							human.setIdle(AnimationType.Count);
						}
					} else {
						goTarget(human);
					}
				}
			} else {
				human.clearTask();
				human.setIdle(AnimationType.Count);
			}
		}

		private bool hasReachedTarget(Human human, Task task) {
			PhysicalEntity taskTarget = task.getTargetEntity();
			if (task.getTargetTerrainRef() != null) {
				// Goes to the terrain reference directly
				return true;
			} else if (taskTarget != null && !taskTarget.isMobile()) {
				// Static targets are considered always reached
				// since distance might have been changed by the task
				// see DepositTask or FarmTask
				return true;
			} else {
				// Example: target distance 2 gives 2.5 with tolerance, so a horizontal offset of
				// (2, 1), squared 5, is below 6.25 and counts as reached.
				float targetDistance = task.getTargetDistance(human) + 0.5f; // 0.5f is the tolerance
				// Need to take the planes dot product into account
				// to prevent the human from detecting the target in a different height
				Vector3 offset = human.getPosition() - task.getPosition();
				// Height is zeroed before squaring, so only ground distance decides.
				offset.y = 0; // Ignore height
				float sqrDistance = offset.sqrMagnitude;
				if (sqrDistance < targetDistance * targetDistance) {
					return true;
				}
				return false;
			}
		}

		public override string getId() {
			// DirectOnly gives a separate id with a Direct suffix, so both variants can be told
			// apart.
			if (mTasksTypes == TaskType.DirectOnly) {
				return GetType().Name + "Direct";
			} else {
				return GetType().Name;
			}
		}

	}

}

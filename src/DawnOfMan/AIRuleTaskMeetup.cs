/*
 * Keeps performers of a meetup task together by sending stragglers to the leader. run acts when
 * the human is more than 1.5 times the action distance from the task position and more than 8
 * units from the leader. It then drops heavy items and transport and sprints toward the leader.
 * The leader is the active, living performer closest to the task position, recomputed on each
 * call.
 */
using UnityEngine;

namespace DawnOfMan {
	public class AiRuleTaskMeetup : AiRule {

		private const float MeetupTriggerDistance = 8f;
		private const float SprintDistance = 50f;

		private TaskType mTasksTypes = TaskType.All;

		public AiRuleTaskMeetup(TaskType tasksTypes = TaskType.All) {
			mTasksTypes = tasksTypes;
		}

		public override bool run(Being being) {
			Human human = being as Human;
			if (human != null) {
				Task task = human.getTask();
				if (task != null && task.requiresMeetup()) {
					if (mTasksTypes == TaskType.All || task.isDirect()) {
						Human leader = getLeader(task);
						if (leader != null && leader != human) {
							// Check distance from collective position (not the leader position)
							if (Vector3.Distance(human.getPosition(), task.getPosition()) > task.getActionDistance() * 1.5f) {
								if (leader.distance(human) > MeetupTriggerDistance) {
									human.dropHeavyItemsAndTransport();
									human.actionTo(leader, 4f, SprintDistance, this, MoveFlags.Sprint);
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		private Human getLeader(Task task) {
			// The leader is the active performer closest to the task position
			int performerCount = task.getPerformerCount();
			// Starts at MaxValue so the first eligible performer becomes leader; null if none is
			// active and alive.
			float minSqrDistance = float.MaxValue;
			Human leader = null;
			Vector3 position = task.getPosition();
			for (int i = 0; i < performerCount; i++) {
				Human performer = task.getPerformer(i);
				if (performer.isActive() && performer.isAlive()) {
					float sqrDistance = (performer.getPosition() - position).sqrMagnitude;
					if (sqrDistance < minSqrDistance) {
						minSqrDistance = sqrDistance;
						leader = performer;
					}
				}
			}
			return leader;
		}

		public override string getId() {
			// DirectOnly gives a separate id with a Direct suffix.
			if (mTasksTypes == TaskType.DirectOnly) {
				return GetType().Name + "Direct";
			} else {
				return GetType().Name;
			}
		}

	}

}

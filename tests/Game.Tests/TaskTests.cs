using DawnOfMan;
using Xunit;

// A task's performer limit and who may be assigned to it, as TaskManager, EntityManager.assignTask and
// Selection use them.
public class TaskTests
{
	// A grown resident, so the child rule does not apply.
	private class Adult : Resident
	{
		public Adult() { mBeingSaveState.Age = Age.Adult; }
	}

	private static TaskAvailability[] tools(TaskAvailability availability)
	{
		var result = new TaskAvailability[9];
		for (int i = 0; i < result.Length; ++i)
			result[i] = availability;
		return result;
	}

	private static bool canAssign(Task task, Human human, TaskAvailability[] availableTools, bool direct = false)
	{
		TaskAvailability materials = TaskAvailability.Unknown;
		return task.canAssign(human, null, availableTools, ref materials, direct);
	}

	[Fact]
	public void AssignmentStopsAtMaxPerformers()
	{
		var task = new TaskKeepAnimals();
		var availableTools = tools(TaskAvailability.Unknown);
		for (int i = 0; i < task.getMaxPerformers(); ++i)
		{
			var resident = new Adult();
			Assert.True(task.canBeAssigned());
			Assert.True(canAssign(task, resident, availableTools));
			resident.setTask(task);
		}

		var late = new Adult();
		Assert.Equal(3, task.getPerformerCount());
		Assert.False(task.canBeAssigned());
		Assert.False(canAssign(task, late, availableTools));
		// A direct order is limited by its caller, not by the automatic maximum.
		Assert.True(canAssign(task, late, availableTools, true));
	}

	[Fact]
	public void ClearingATaskFreesAPlaceAndKeepsTheOrder()
	{
		var task = new TaskKeepAnimals();
		var residents = new[] { new Adult(), new Adult(), new Adult() };
		foreach (var resident in residents)
			resident.setTask(task);

		residents[1].clearTask();

		Assert.Equal(2, task.getPerformerCount());
		Assert.False(task.isPerformer(residents[1]));
		Assert.Same(residents[0], task.getFirstPerformer());
		Assert.Same(residents[2], task.getNextPerformer(residents[0]));
		Assert.Null(task.getNextPerformer(residents[2]));
		Assert.True(task.canBeAssigned());
		Assert.True(canAssign(task, new Adult(), tools(TaskAvailability.Unknown)));
	}

	[Fact]
	public void AToolTaskNeedsAFreeToolWhenTheHumanHasNone()
	{
		var task = new TaskHunt();
		var hunter = new Adult();

		Assert.False(canAssign(task, hunter, tools(TaskAvailability.Unavailable)));
		Assert.True(canAssign(task, hunter, tools(TaskAvailability.Available)));

		task.setMaxPerformers(1);
		hunter.setTask(task);
		Assert.False(canAssign(task, new Adult(), tools(TaskAvailability.Available)));
	}

	// Tasks are assigned in the manager's order: the lower priority group first, and a raised task
	// (the selection's "Raise priority") with the high-priority group, ahead of every other kind.
	[Fact]
	public void TheManagerKeepsTasksInPriorityOrderAndARaisedTaskGoesFirst()
	{
		var manager = new TaskManager();
		var build = new TaskBuild();
		var animals = new TaskKeepAnimals();
		var raised = new TaskRecycle();
		raised.setHighPriority(true);

		manager.addTask(build);
		manager.addTask(animals);
		manager.addTask(raised);

		Assert.Same(raised, manager.getTask(0));
		Assert.Same(animals, manager.getTask(1));
		Assert.Same(build, manager.getTask(2));
	}
}

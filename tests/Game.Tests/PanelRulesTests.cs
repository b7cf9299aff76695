/*
 * Checks two rules the panels rely on: how a Limit reports the room left under its amount, and how
 * script conditions, read from XML through the game's Deserializer, answer an event reason.
 */
using System.Globalization;
using System.Text;
using DawnOfMan;
using MeldeMex;
using Xunit;

namespace Game.Tests
{
	// The rules the panels' jobs rest on.
	public class PanelRulesTests
	{
		[Fact]
		public void ALimitKeepsRoomUntilItsAmountAndUnlimitedIsTheLastOption()
		{
			Limit limit = new Limit(SubCategory.Fish, LimitType.Amount, 10);
			Assert.Equal(System.Array.IndexOf(Limit.Options, "10"), limit.getValueOptionIndex());
			// Room left is the amount minus what is held: 10 - 6 = 4, and 10 - 12 = -2 once over
			// the limit.
			Assert.Equal(4, limit.getAmountToLimit(6));
			Assert.Equal(-2, limit.getAmountToLimit(12));

			limit.setLimitIndex(0);
			Assert.Equal(0, limit.getAmountToLimit(0));
			// The last option stands for no limit, so any held amount leaves int.MaxValue of room.
			limit.setLimitIndex(Limit.Options.Length - 1);
			Assert.Equal(int.MaxValue, limit.getAmountToLimit(1000));
			Assert.Equal(Limit.Options.Length - 1, limit.getValueOptionIndex());
		}

		private static LogicalCondition readCondition(string xml)
		{
			ConditionHolder holder = new ConditionHolder();
			// The fragment is wrapped in a holder element so the condition is read as the holder's
			// field, and the condition types are registered on the deserializer before it reads.
			Deserializer deserializer = new Deserializer(Encoding.UTF8.GetBytes("<holder>" + xml + "</holder>"), "condition");
			LogicalCondition.addAllToDeserializer(deserializer);
			deserializer.deserialize(holder);
			deserializer.close();
			return holder.Condition;
		}

		private class ConditionHolder
		{
			public LogicalCondition Condition = null;
		}

		[Fact]
		public void ScriptConditionsPassTheirEventOnOnlyWhereTheyAreMeantTo()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			LogicalCondition newGame = readCondition("<condition type=\"NewGame\"/>");
			Assert.True(newGame.evaluate(EventReason.NewGame));
			Assert.False(newGame.evaluate(EventReason.Update));

			// A Not inverts its sub-condition for either reason.
			LogicalCondition notNewGame = readCondition("<condition type=\"Not\"><sub_condition type=\"NewGame\"/></condition>");
			Assert.False(notNewGame.evaluate(EventReason.NewGame));
			Assert.True(notNewGame.evaluate(EventReason.Update));

			// An and hands its parts the update, not its own event.
			LogicalCondition andNewGame = readCondition("<condition type=\"And\"><sub_conditions><condition type=\"NewGame\"/></sub_conditions></condition>");
			Assert.False(andNewGame.evaluate(EventReason.NewGame));
		}
	}
}

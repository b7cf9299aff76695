/*
 * Base for conditions read from data, where each subclass returns true or false from evaluate and
 * reads its own settings in deserialize. addAllToDeserializer registers each listed condition
 * under its class name with "Condition" removed. For example, ConditionValueEquals appears as
 * "ValueEquals" in data.
 */
using MeldeMex;
using System;

namespace DawnOfMan
{
    public abstract class LogicalCondition : SelfSerializable
    {
		/// <summary>
		/// Callers that pass no reason evaluate with EventReason.Update.
		/// </summary>
		public abstract bool evaluate(EventReason eventReason = EventReason.Update);
		
        //Serializable
		public void serialize(Serializer serializer, SerializerState serializerState)
        {

        }

        public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {

        }

        private static void add<T>(Deserializer deserializer)
            where T : LogicalCondition
        {
            deserializer.registerType<T>(typeof(T).Name.Replace("Condition",""));
        }

        public static void addAllToDeserializer(Deserializer deserializer)
        {
            add<ConditionNot>(deserializer);
            add<ConditionOr>(deserializer);
            add<ConditionAnd>(deserializer);

            add<ConditionAnyTasksActive>(deserializer);
            add<ConditionAnyWorkAreasActive>(deserializer);

            add<ConditionInitGame>(deserializer);
            add<ConditionNewGame>(deserializer);

            add<ConditionValueEquals>(deserializer);
            add<ConditionValueReached>(deserializer);
            add<ConditionTimeElapsed>(deserializer);

            add<ConditionEntityCountReached>(deserializer);
            add<ConditionEntityCountComparison>(deserializer);
            add<ConditionEntityNearMarker>(deserializer);

			add<ConditionEraUnlocked>(deserializer);
			add<ConditionTechUnlocked>(deserializer);
			
			add<ConditionScenarioCompleted>(deserializer);
			
			add<ConditionIsGameInteractionPending>(deserializer);
			add<ConditionIsAlive>(deserializer);
        }
    }
}

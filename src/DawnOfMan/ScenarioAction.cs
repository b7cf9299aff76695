/*
 * Base class for scenario actions: each subclass implements run and usually overrides deserialize
 * to read its settings. Its saving and loading do nothing by default. addAllToDeserializer
 * registers every listed action class with a deserializer so that scenario data can name them.
 */
using MeldeMex;


namespace DawnOfMan
{
    public abstract class ScenarioAction : SelfSerializable
    {

        public abstract void run(Scenario scenario);

        virtual public void serialize(Serializer serializer, SerializerState serializerState) { }

        virtual public void deserialize(Deserializer deserializer, DeserializerState deserializerState) { }

        /// <summary>
        /// Registers each class under its name with "Action" removed, so ActionSpawn is read as
        /// "Spawn" and ActionSetTraderPeriod as "SetTraderPeriod".
        /// </summary>
        static void add<T>(Deserializer deserializer) where T : ScenarioAction { deserializer.registerType<T>(typeof(T).Name.Replace("Action", "")); }

        public static void addAllToDeserializer(Deserializer deserializer)
        {
            add<ActionClearTrees>(deserializer);
            add<ActionSetLocationMarker>(deserializer);
            add<ActionSetUiMarker>(deserializer);

            add<ActionQuitGame>(deserializer);
            add<ActionSpawn>(deserializer);
            add<ActionTriggerRaiderAttack>(deserializer);
            add<ActionUnlock>(deserializer);

            add<ActionSetGoal>(deserializer);
            add<ActionSetGoalsHint>(deserializer);
            add<ActionFocusCamera>(deserializer);
            add<ActionClearLocationMarkers>(deserializer);
            add<ActionClearUiMarkers>(deserializer);
            add<ActionClearGoals>(deserializer);

            add<ActionSetTraderPeriod>(deserializer);
            add<ActionSetMigrationParameters>(deserializer);
            add<ActionSetKnowledgeParameters>(deserializer);
            add<ActionSetBirthParameters>(deserializer);
            add<ActionSetDiseaseParameters>(deserializer);
            add<ActionSetAnimalPopulation>(deserializer);

            add<ActionHideUi>(deserializer);
            add<ActionSetUiLocked>(deserializer);
            add<ActionSetTimeScale>(deserializer);

            add<ActionSetWeather>(deserializer);
            add<ActionSetRaider>(deserializer);
            add<ActionSetTimeOfYear>(deserializer);
            add<ActionSetFeatureEnabled>(deserializer);
            add<ActionSetGameplayFlags>(deserializer);

            add<ActionShowMessage>(deserializer);
        }
    };
}

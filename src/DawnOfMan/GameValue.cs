/*
 * Maps enum identifiers to live values read from the current game singletons, with one getter per
 * result type: string, int, float, time as double, and entity counts. Conditions such as
 * ValueEquals and ValueReached parse a configured name into one of these enums and call the
 * matching getter. Each getter throws for any enum value its switch does not handle.
 */
using UnityEngine;
using MeldeMex;
using System;

namespace DawnOfMan
{
    public static class GameValue
    {
        public static String getStringGameValue(StringGameValue gameValue)
        {
            switch (gameValue)
            {
                case StringGameValue.CurrentScenario:
                    // With no current scenario the value is null, which never equals the non-null
                    // Value a ValueEquals condition requires.
                    if (TransientSingleton<Scenario>.CurrentInstance != null) {
 						return TransientSingleton<Scenario>.CurrentInstance.getId();                       
                    }
                    return null;
                case StringGameValue.CurrentEra:
                    // Returns the era enum's name, so conditions compare against that name.
                    return TransientSingleton<KnowledgeManager>.CurrentInstance.getEra().ToString();
                case StringGameValue.CurrentGameState:
                    return Singleton<GameManager>.Instance.getCurrentGameStateId();
            }
            throw new Exception("Invalid string game value: " + gameValue);
        }

        public static int getIntGameValue(IntGameValue gameValue)
        {
            switch (gameValue)
            {
                // Population reads EntityManager without a null check. ResidentCount below returns
                // the same count but falls back to 0 when no EntityManager exists.
                case IntGameValue.Population:
                    return TransientSingleton<EntityManager>.CurrentInstance.getResidentCount();

                case IntGameValue.DomesticAnimalCount:
                    return TransientSingleton<EntityManager>.CurrentInstance.getResidentAnimalCount();

                case IntGameValue.CompletedMilestones:
                    // Milestone totals come from the profile for a given game mode, not from the
                    // current game.
                    return Singleton<Profile>.Instance.getTotalMilestones(GameModeType.Normal);
				
				case IntGameValue.CompletedHardcoreMilestones:
					return Singleton<Profile>.Instance.getTotalMilestones(GameModeType.Hardcore);

                case IntGameValue.ResidentCount:
                    if (TransientSingleton<EntityManager>.CurrentInstance != null) {
 						return TransientSingleton<EntityManager>.CurrentInstance.getResidentCount();                       
                    }
                    return 0;
                case IntGameValue.KnowledgeAmount:
                    return TransientSingleton<KnowledgeManager>.CurrentInstance.getKnowledgeAmount();
                case IntGameValue.GameSpeed:
                    // Mathf.RoundToInt rounds halves to the even integer, so time scales of 1.5
                    // and 2.5 both report 2.
                    return Mathf.RoundToInt(TransientSingleton<TimeManager>.CurrentInstance.getTimeScale());
            }
            throw new Exception("Invalid int game value: " + gameValue);
        }

        public static float getFloatGameValue(FloatGameValue gameValue)
        {
            switch (gameValue)
            {
                case FloatGameValue.CameraDistanceMoved:
                    return TransientSingleton<GameCamera>.CurrentInstance.getDisplacementFromReferencePosition();
                case FloatGameValue.CameraAngleRotated:
                    return TransientSingleton<GameCamera>.CurrentInstance.getAngleFromReferenceRotation();
            }
            throw new Exception("Invalid float game value: " + gameValue);
        }

        public static double getTimeGameValue(TimeGameValue gameValue)
        {
            switch (gameValue)
            {
                case TimeGameValue.GameTime:
                    // Every time value is read as a double from an EventManager elapsed-time
                    // getter.
                    return TransientSingleton<EventManager>.CurrentInstance.getGameTimeElapsed();

                case TimeGameValue.RealTime:
                    return TransientSingleton<EventManager>.CurrentInstance.getRealTimeElapsed();

                case TimeGameValue.EraRealTime:
                    return TransientSingleton<EventManager>.CurrentInstance.getEraRealTimeElapsed();

                case TimeGameValue.GoalsCompletedTime:
                    return TransientSingleton<EventManager>.CurrentInstance.getGoalsCompletedTimeElapsed();

                case TimeGameValue.EventTriggeredTime:
                    return TransientSingleton<EventManager>.CurrentInstance.getEventTriggeredTimeElapsed();

                case TimeGameValue.PrimalVisionTime:
                    return TransientSingleton<EventManager>.CurrentInstance.getPrimalVisionTimeElapsed();
				
				case TimeGameValue.MessageTime:
					return TransientSingleton<EventManager>.CurrentInstance.getMessageTimeElapsed();
                    
            }
            throw new Exception("Invalid time game value: " + gameValue);
        }

        /// <summary>
        /// entityType is cast to whichever enum each case needs (AnimalType, ResourceType,
        /// BuildableType or Recipe), so callers must pass a value that is meaningful in that enum.
        /// KilledRaiders and LockedTechs ignore it.
        /// </summary>
        public static int getEntityCountGameValue(EntityCountGameValue gameValue, EntityType entityType)
        {
            switch (gameValue)
            {
                case EntityCountGameValue.All:
                    return TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(entityType);

                case EntityCountGameValue.HuntedAnimals:
                    return TransientSingleton<KnowledgeManager>.CurrentInstance.getHuntedAnimalCount((AnimalType)entityType);

                case EntityCountGameValue.KilledRaiders:
                    return TransientSingleton<KnowledgeManager>.CurrentInstance.getKilledRaiderCount();

                case EntityCountGameValue.ProducedResources:
                    return TransientSingleton<KnowledgeManager>.CurrentInstance.getProducedResourceCount((ResourceType)entityType);

                case EntityCountGameValue.BuiltStructures:
                    // Only structures built by Team.Player are counted.
                    return TransientSingleton<EntityManager>.CurrentInstance.getBuiltEntityCount(
                        Team.Player, (BuildableType)entityType);

                case EntityCountGameValue.AliveAnimals:
                    return TransientSingleton<EntityManager>.CurrentInstance.getAliveEntityCount((AnimalType)entityType);

                case EntityCountGameValue.DeadAnimals:
                    return TransientSingleton<EntityManager>.CurrentInstance.getDeadAnimalCount((AnimalType)entityType);

                case EntityCountGameValue.PredictedAmount:
                    // The current count plus this type's amount in the predicted production, so 10
                    // in stock and 4 predicted give 14.
                    int baseline = TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(entityType);
                    baseline += CraftQueue.calculatePredictedProduction().getAmount(entityType);
                    return baseline;

                case EntityCountGameValue.LockedTechs:
                    return TransientSingleton<EntityManager>.CurrentInstance.countLockedTechs();
				
				case EntityCountGameValue.ContinuousAmount:
					return TransientSingleton<EntityManager>.CurrentInstance.getContinuousRecipeCount((Recipe) entityType);
            }
            throw new Exception("Invalid entity count: " + gameValue);
        }
    }
}

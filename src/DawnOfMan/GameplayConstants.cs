/*
 * Holds gameplay tuning numbers: recovery and decay times for stats, morale effects, task
 * durations, distances, age and gender factors, temperatures, and combat and disease values.
 * Everything is const except the arrays and TimeValue fields, which cannot be compile-time
 * constants and are static readonly instead. readonly fixes only the reference, so array elements
 * can still be changed at runtime.
 */
using UnityEngine;

namespace DawnOfMan
{
    public static class GameplayConstants
    {
        /// <summary>
        /// Four entries, indexed 0 to 3; an index outside that range throws.
        /// </summary>
        public static readonly float[] AttackDamages = { 20.0f,
            30,
            35,
            40
        };

        public const float StaminaRecoveryTime = 300;
        public const float HealthRecoveryTime = 1200;
        public const float RestRecoveryTime = 180;
        public const float NutritionRecoveryTime = 30;
        public const float NutritionRecoveryPerMeal = 0.5f;
        public const float HydrationRecoveryTime = 30;
        public const float HydrationRecoveryPerResource = 0.75f;

        public const float RestDecayTime = 1500;
        public const float NutritionDecayTime = 1800;
        public const float HydrationDecayTime = 1500;
        public const float HerbivoreNutritionDecayTime = 1500;
        public const float HerbivoreHydrationDecayTime = 1500;
        public const float HealthDecayTime = 300;
        public const float StaminaDecayTime = 60;
        public const float FuelDecayTime = 600;

        /// <summary>
        /// These decay times are measured in game years (0.25, 1 and 2) through TimeValue, unlike
        /// the plain numbers elsewhere.
        /// </summary>
        public static readonly TimeValue DefaultRawFoodDecayTime = new TimeValue(0.25f, TimeUnit.GameYear);
        public static readonly TimeValue DefaultFoodDecayTime = new TimeValue(1.0f, TimeUnit.GameYear);
        public static readonly TimeValue DefaultResourceDecayTime = new TimeValue(2.0f, TimeUnit.GameYear);           

        public const float MoraleStructureRecoveryTime = 360;
        public const float MoraleAlcoholRecoveryTime = 60;
        public const float MoraleRecoveryPerAlcoholicResource = 0.5f;
        /// <summary>
        /// 1.0 / 1200 is used because 1 / 1200 would be integer division and give 0. The result is
        /// about 0.000833.
        /// </summary>
        public const float MoraleContinuousRecoveryRate = 1.0f / 1200;
        public const float MoraleKillRecovery = 0.25f;
        public const float MoraleKillRecoveryRadius = 30.0f;

        public const float MoraleLowStatsDecayTime = 120;
        public const float MoraleCarryHeavyDecayTime = 600;
        public const float MoraleRawFoodDecay = 0.2f;
        public const float MoraleHarvestingDecay = 0.1f;
        public const float MoralePlantingDecay = 0.1f;
        public const float MoraleDeathDecay = 0.2f;
        public const float MoraleDeathDecayRadius = 20;

        /// <summary>
        /// Critical (0.25) lies below the warning sign (0.3), which lies below the low threshold
        /// (0.5).
        /// </summary>
        public const float StatLowThreshold = 0.5f;
        public const float StatCriticalThreshold = 0.25f;
        public const float StatWarningSign = 0.3f;

        public const float ButcherTime = 30;
        public const float CollectionTime = 30;
        public const float GatheringTime = 30;
        public const float WaterExtractionTime = 10;
        public const float FishingTime = 75;
        public const float MilkingTime = 50;
        public const float ShearingTime = 50;
        public const float MudExtractionTime = 50;
        public const float MiningTime = 90;
        public const float CuttingDownTime = 120;
        public const float HarvestingTime = 75;
        public const float PlantingTime = 50;

        public const float HuntSprintDistance = 20;
        public const float PredatorEscapeDistance = 20;
        public const float PredatorEscapeRunDistance = 40;

        public const float YoungSpeedFactor = 0.666f;
        public const float OldSpeedFactor = 0.75f;

        public const float YoungHealthFactor = 0.5f;
        public const float OldHealthFactor = 0.75f;
        public const float FemaleHealthFactor = 0.90f;

        public const float YoungStaminaFactor = 0.5f;
        public const float OldStaminaFactor = 0.75f;

        /// <summary>
        /// Four speed multipliers, indexed 0 to 3, rising from 1.0 to 2.0.
        /// </summary>
        public static readonly float[] AttributeSpeeds = { 1.0f,
            1.5f,
            1.75f,
            2.0f
        };

        public const float FishingDecrease = 0.332f;
        public const float FishingRecoveryTime = 7200;

        public const float TamingTime = 60;

        public const float MudDecrease = 0.332f;
        public const float MudRecoveryTime = 2400;

        public const float BirdHeight = 25;
        public const int MaxQueuedCraftingItems = 16;

        public const float YearTime = 4800.0f;
        public const int BiologicalYearsPerYear = 5;

        public const float MaxStructureHeightDifference = 1.5f;

        public const float WarmTemperature = 20;
        public const float ColdTemperature = 15;
		public const float WarmthAttributeTemperature = 7.5f;
        public const float BodyTemperatureRecoveryFactor = 0.01f;
        public const float BodyTemperatureDecayFactor = 0.001f;

        public const float FireTemperatureBonus = 15;
        public const float StructureTemperatureBonus = 15;

        public const float SurpriseAttackFactor = 2;
        public const float AlertStatsDecayFactor = 0.5f;

        public const float HumanCombatSprintDistance = 30;
        public const float HumanCombatDistance = 50;
        public const float AnimalCombatDistance = 30;

        public const float WatchtowerRangeFactor = 1.5f;

        public const float ClothingArmor = 0.1f;

        public const float TraderWaitTime = 240;

        /// <summary>
        /// Both values equal three times YearTime (3 × 4800 = 14400).
        /// </summary>
        public const float TreeRegrowthCooldown = 14400;
        public const float TreeRegrowthTime = 14400;

        public const float YoungGuardDistance = 5.0f;
        /// <summary>
        /// 5 × 5 = 25, for comparing against squared distances without taking a square root.
        /// </summary>
        public const float SqrYoungGuardDistance = YoungGuardDistance * YoungGuardDistance;

        public const float DomesticAnimalProductionTime = 960;

        public const float ConditionHealthTriggerThreshold = 0.75f;
        public const float ConditionTime = 300;
        public const float ConditionTimeVariance = 120;
        /// <summary>
        /// 0.5 / 300 is about 0.001667, so applied across the whole ConditionTime it adds up to
        /// 0.5.
        /// </summary>
        public const float ConditionHealthDecrease = 0.5f / ConditionTime;
        public const float ConditionDelay = 300;

        public const int CombatInfectionChance = 8;

        public const int LowStatsDiseaseChance = 8;

        public const float CollectionDistance = 2;
        public const float HarvestDistance = 2;

        public const int MiningToolDecay = 2;
        public const int WoodcuttingToolDecay = 3;

        public const float AnimalWanderPeriod = 60;
        public const float HumanWanderPeriod = 30;
        public const float WanderVariance = 10;

        public const float MaxChildCarryDistance = 200.0f;
        /// <summary>
        /// 200 × 200 = 40000, the squared form of MaxChildCarryDistance.
        /// </summary>
        public const float SqrMaxChildCarryDistance = MaxChildCarryDistance * MaxChildCarryDistance;
        public const int MaxSettlementNameLength = 20;

        public const float TansportSearchRadius = 75.0f;
		
		public const int MiningResourcesPerState = 3;
        
    }
}

/*
 * A hostile human with combat, approach and attack AI rules that keeps two penalty values in a
 * state object hooked into the human save state. Attacking a wall or a gate adds 25 to the
 * matching penalty, and each tick drains both by the time step. On death it removes its clothing,
 * reports the kill and adjusts resident morale, and it declares the residents victorious once no
 * hostile human is left alive.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class Raider : Human
    {
        public class RaiderSaveState
        {
            public float WallDistancePenalty = 0;
            public float GateDistancePenalty = 0;
        }

        private const float PenaltyPerWall = 25;
        private const float PenaltyPerGate = 25;
        private RaiderSaveState mRaiderSaveState = new RaiderSaveState();

        public Raider()
        {
            mHumanSaveState.DerivedState = mRaiderSaveState;
            mSaveState.Team = Team.Hostile;
        }

        public override void tick(float timeStep)
        {
            base.tick(timeStep);

            // Penalties fall by timeStep each tick but never drop below the current timeStep. A
            // penalty of 25 with a step of 0.5 reads 24.5 after one tick and settles at 0.5 rather
            // than 0.
            mRaiderSaveState.WallDistancePenalty = Mathf.Max(timeStep, mRaiderSaveState.WallDistancePenalty - timeStep);
            mRaiderSaveState.GateDistancePenalty = Mathf.Max(timeStep, mRaiderSaveState.GateDistancePenalty - timeStep);
        }

        public override OutfitColors getOutfitColors()
        {
            return getOutfitColorSet().Raider;
        }

        public override string getAiRuleId() => "Raiders";

        public override void createAiRules(AiRuleList ruleList)
        {
            ruleList.add(new AiRuleRaiderCombat());
            ruleList.add(new AiRuleRaiderApproachSettlement());
            ruleList.add(new AiRuleRaiderAttackSettlement());
        }

        public override bool hasStat(StatType statType) => statType == StatType.Health || statType == StatType.Stamina;

        public override void onDeath(DeathType deathType, Being attacker)
        {
            PhysicalEntity garment = findItem(EntityFlags.Clothing); // Raiders shouldn't be holding anything.
            if (garment != null)
            {
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(garment);
            }

            base.onDeath(deathType, attacker);

            // Track Progress
            TransientSingleton<KnowledgeManager>.CurrentInstance.onRaiderKilled(this);

            // Raider morale changes.
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            // The victory check runs before the per-raider morale offset, so the last raider's
            // death triggers both calls at this raider's position.
            if (entityManager.getAliveHumanCount(Team.Hostile) == 0)
            {
                // All raiders are dead and the residents won!
                entityManager.setResidentVictorious(getPosition(), 30);
            }
            // All (surviving) residents gain a bit of morale as each raider dies
            entityManager.offsetResidentMorale(getPosition(), 30f, 0.25f);
        }

        public float getWallDistancePenalty()
        {
            return mRaiderSaveState.WallDistancePenalty;
        }

        public float getGateDistancePenalty()
        {
            return mRaiderSaveState.GateDistancePenalty;
        }

        public void onWallAttacked()
        {
            // Repeated attacks stack: two wall attacks in a row add 50 before any decay.
            mRaiderSaveState.WallDistancePenalty += PenaltyPerWall;
        }

        public void onGateAttacked()
        {
            mRaiderSaveState.GateDistancePenalty += PenaltyPerGate;
        }
    }
}

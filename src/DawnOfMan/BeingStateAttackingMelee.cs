/*
 * Runs a looping melee attack on one target. onInit picks the animation and sound from the being's
 * fighting tool or type and turns it toward the target, and onFirstInit sets the delay before the
 * first hit. Each update counts TimeLeft down and slides the being toward the target at sprint
 * speed, within a capped total distance. When TimeLeft reaches zero, onHit works out damage and
 * range and applies damage, kill handling, knockback and tool wear. It then either adds one attack
 * period to keep swinging or sets the being idle to end the attack.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateAttackingMelee : BeingState
    {
        /// <summary>
        /// Cap on the total distance the being may slide toward its target during the whole state,
        /// in position units.
        /// </summary>
        private const float MaxDisplacement = 0.5f;

        private class AttackingSaveState
        {
            /// <summary>
            /// Countdown to the next hit in time-step units; it can fall below zero before onHit
            /// adds the next period.
            /// </summary>
            public float TimeLeft;
            public EntityRef<PhysicalEntity> Target;
            /// <summary>
            /// Distance slid so far, compared with MaxDisplacement to stop further closing in.
            /// </summary>
            public float Displacement = 0.0f;
        }

        private AttackingSaveState mMeleeSaveState = new AttackingSaveState();

        public BeingStateAttackingMelee()
        {
            mSaveState.DerivedState = mMeleeSaveState;
        }

        public static BeingStateAttackingMelee create(PhysicalEntity target)
        {
            BeingStateAttackingMelee beingStateAttackingMelee = new BeingStateAttackingMelee();

            beingStateAttackingMelee.initState(target);

            return beingStateAttackingMelee;
        }

        public void initState(PhysicalEntity target)
        {
            mMeleeSaveState.Target = new EntityRef<PhysicalEntity>(target);
        }

        public override void onInit()
        {
            ResourceType fightingType = mBeing.findToolType(ResourceAttribute.Fighting);
            // AnimationType.Count marks "no animation". With no fighting tool, or a tool without
            // its own melee animation, AttackingMelee is used.
            AnimationType attackAnimation = fightingType == null ? AnimationType.Count : fightingType.getAttackMeleeAnimation();
            AnimationType animationType = attackAnimation != AnimationType.Count ? attackAnimation : AnimationType.AttackingMelee;
            SfxDefinition3D sfxDefinition = AudioList<AudioListGameEntities>.Instance.getAttackSound(mBeing.getBeingType());

            // Humans always use the generic melee sound in place of the per-type sound.
            if (mBeing as Human != null)
            {
                sfxDefinition = AudioList<AudioListGame>.Instance.AttackMelee;
            }

            mBeing.playAnimation(animationType, WrapMode.Loop, sfxDefinition);

            mBeing.setActiveProp(fightingType, null, null);

            // Look at target direction
            PhysicalEntity targetEntity = mMeleeSaveState.Target.Value;

            if (targetEntity != null)
            {
                // An attack between two team 0 entities is refused with an exception.
                if (targetEntity.getTeam() == 0 && mBeing.getTeam() == 0)
                {
                    throw new System.Exception("Player entity trying to attack another player entity");
                }

                Vector3 targetVector = targetEntity.getPosition() - mBeing.getPosition();

                // Turning is skipped when the target is almost on top of the being (squared
                // distance up to 0.1), where the direction would be close to zero length.
                if (targetVector.sqrMagnitude > 0.1f)
                {
                    mBeing.setDirection(targetVector.setY(0).normalized);
                }
            }
        }

        public override void onFirstInit()
        {
            // The first hit comes after the being's attack hit time.
            mMeleeSaveState.TimeLeft = mBeing.getAttackHitTime();
            // Despite its name, this holds the acting being cast to Human, so the voice played is
            // the one of the being that swings.
            Human targetHuman = mBeing as Human;

            if (targetHuman != null)
            {
                SfxPlayer.Instance.play3D(targetHuman.getAttackVoice(), targetHuman.getPosition());
            }
        }

        public override void update(float timeStep)
        {
            // Movement runs every update before the hit check, so the being keeps closing in
            // during the countdown.
            mMeleeSaveState.TimeLeft -= timeStep;

            // Run towards target
            moveTowardsTarget(timeStep);

            if (mMeleeSaveState.TimeLeft <= 0.0f)
            {
                onHit();
            }
        }

        private void moveTowardsTarget(float timeStep)
        {
            PhysicalEntity targetEntity = mMeleeSaveState.Target.Value;

            // Once the total Displacement reaches 0.5, the being no longer moves, even if the
            // target is still out of range.
            if (targetEntity != null && targetEntity.isValidAttackTarget() && mMeleeSaveState.Displacement < MaxDisplacement)
            {
                ResourceType fightingType = mBeing.findToolType(ResourceAttribute.Fighting);

                Vector3 targetVector = targetEntity.getPosition() - mBeing.getPosition();

                float range = mBeing.getMeleeAttackRange(targetEntity, fightingType);
                targetVector.y = 0;
                float distance = targetVector.magnitude;
                
                if (distance > 0.1f)
                {                    
                    // Inside range the being only turns to face the target; it moves only when
                    // farther than range.
                    bool additionalMovement = distance > range;

                    Vector3 targetDirection = targetVector.normalized;

                    mBeing.setDirection(targetDirection);

                    if (additionalMovement)
                    {
                        float targetDistance = distance - range;

                        // For example, sprint speed 6 and timeStep 0.1 allow 0.6, but if the
                        // target is only 0.3 beyond range, just 0.3 is moved, so the being stops
                        // at range.
                        float displacement = Mathf.Min(mBeing.getBeingType().getSprintSpeed() * timeStep, targetDistance);

                        mMeleeSaveState.Displacement += displacement;

                        mBeing.setPosition(mBeing.getPosition() + targetDirection * displacement);
                    }
                }
            }
        }

        private void onHit()
        {
            PhysicalEntity targetEntity = mMeleeSaveState.Target.Value;
            float damage;
            bool stopAttack = false;

            // canAttack also supplies the raw damage, which is zero when it returns false.
            if (canAttack(targetEntity, out damage))
            {
                Resource fightingTool = mBeing.findTool(ResourceAttribute.Fighting);
                ResourceType fightingType = fightingTool == null ? null : fightingTool.getResourceType();
                Vector3 targetVector = targetEntity.getPosition() - mBeing.getPosition();
                Vector3 targetVectorFlat = new Vector3(targetVector.x, 0, targetVector.z);
                float range = mBeing.getMeleeAttackRange(targetEntity, fightingType);
                float distance = targetVectorFlat.magnitude;

                // Hits land up to twice the range. With range 1.5, a target at 3.0 is hit and one
                // at 3.1 ends the attack.
                if (distance <= range * 2)
                {
                    // Adding the period to a countdown that is zero or slightly negative keeps
                    // hits evenly spaced even when an update overshoots.
                    mMeleeSaveState.TimeLeft += mBeing.getAttackPeriod();
                    SfxPlayer.Instance.play3D(getImpactSound(targetEntity), targetEntity.getPosition());

                    // Danger is raised when the target is on team 0 or is of the settlement's
                    // controllable animal type.
                    if (targetEntity.getTeam() == 0 || SettlementManager.CurrentInstance.getControllableAnimal() == targetEntity.getPhysicalEntityType())
                    {
                        AttackManager.CurrentInstance.onDanger(mBeing);
                    }

                    spawnBloodParticles(targetEntity, targetVector, distance);

                    // attackDamage takes a fraction of max health, so 20 damage on a 100-health
                    // target passes 0.2.
                    float finalDamage = damage / targetEntity.getMaxHealth();

                    bool isKilled = targetEntity.attackDamage(finalDamage, mBeing);
                    EntityManager.CurrentInstance.onViolence(mBeing, targetEntity);

                    if (isKilled)
                    {
                        addButcherTask(targetEntity);

                        // Hunting knowledge is recorded only when a Resident kills an Animal.
                        if (mBeing as Resident != null)
                        {
                            Animal animal = targetEntity as Animal;

                            if (animal != null)
                            {
                                KnowledgeManager.CurrentInstance.onAnimalHunted(animal);
                            }
                        }

                        stopAttack = true;
                    }
                    else
                    {
                        SfxPlayer.Instance.play3D(targetEntity.getHitVoice(), targetEntity.getPosition());

                        // Between range and twice range, the hit still lands but ends the attack.
                        // Within range, knockback may apply and swinging continues.
                        if (distance <= range)
                        {
                            doKnockback(targetEntity, targetVector, distance);
                        }
                        else
                        {
                            stopAttack = true;
                        }
                    }

                    // Wear out weapon
                    if (fightingTool != null && fightingTool.onUsage())
                    {
                        // Tool wear is applied on killing and non-killing hits alike, and a tool
                        // whose onUsage returns true stops the attack.
                        stopAttack = true;
                    }
                }
                else
                {
                    stopAttack = true;
                }
            }
            else
            {
                stopAttack = true;
            }

            // Set being to idle
            if (mBeing != null)
            {
                // The attack continues only if nothing above set stopAttack; otherwise the being
                // is set idle.
                if (stopAttack)
                {
                    mBeing.setIdle(AnimationType.Count, 0.0f);
                }
            }
        }

        private void spawnBloodParticles(PhysicalEntity targetEntity, Vector3 targetVector, float distance)
        {
            // Starts at the target's centre and, unless the two nearly overlap, shifts back toward
            // the striking side by the target's max half size.
            Vector3 particlePosition = targetEntity.getCenter();

            if (distance > 0.1f)
            {
                particlePosition -= targetVector.normalized * targetEntity.getMaxHalfSize();
            }

            // Only Being targets get impact particles; other entities get none.
            if (targetEntity as Being != null)
            {
                ParticleWrapper particleBlood = ParticleManager.CurrentInstance.create(targetEntity.getPhysicalEntityType().getImpactParticles(), particlePosition, mBeing.getRotation());
                particleBlood.stop(2.0f);
            }
        }

        private void addButcherTask(PhysicalEntity targetEntity)
        {
            Animal targetAnimal = targetEntity as Animal;
            Resident resident = mBeing as Resident;

            // A Resident killing an Animal queues a butcher task, and any other kill cancels the
            // tasks that target the dead entity.
            if (resident != null && targetAnimal != null)
            {
                resident.addButcherTask(targetAnimal);
            }
            else
            {
                TaskManager.CurrentInstance.cancelTasks(new TaskTarget(targetEntity));
            }
        }

        private void doKnockback(PhysicalEntity targetEntity, Vector3 targetVector, float distance)
        {
            Human targetHuman = targetEntity as Human;

            if (targetHuman != null)
            {
                if (targetHuman.isAlive())
                {
                    if (distance > 0.1f)
                    {
                        // Only living Human targets farther than 0.1 can fall, with the being
                        // type's chance per hit; a chance of 0 never rolls.
                        float knockBackChance = mBeing.getBeingType().getKnockBackChance();

                        if (knockBackChance > 0.0f && RandomGenerator.Instance.randomBool(knockBackChance))
                        {
                            targetHuman.setState(BeingStateFalling.create(targetVector.normalized));
                        }
                    }
                }
            }
        }

        private bool canAttack(PhysicalEntity targetEntity, out float outDamage)
        {
            // outDamage stays 0 on every false return.
            outDamage = 0;

            float efficiency = mBeing.getEfficiencyRatio();

            if (targetEntity != null && targetEntity.isValidAttackTarget())
            {
                Animal myAnimal = mBeing as Animal;

                // Animals deal their type's damage with no tool. Other beings need a fighting
                // tool, so a being without one cannot attack.
                if (myAnimal != null)
                {
                    // For example, efficiency 0.8 and attack damage 25 give 20.
                    outDamage = efficiency * myAnimal.getAnimalType().getAttackDamage();

                    return true;
                }
                else
                {
                    Resource fightingTool = mBeing.findTool(ResourceAttribute.Fighting);

                    if (fightingTool != null)
                    {
                        outDamage = efficiency * fightingTool.getResourceType().getMeleeDamage();

                        return true;
                    }
                }
            }

            return false;
        }

        private SfxDefinition getImpactSound(PhysicalEntity targetEntity)
        {
            // Humans get weapon-hit sounds chosen by whether the target is a Being; every other
            // being uses BeingHitBeing.
            if (mBeing as Human != null)
            {
                if (targetEntity as Being != null)
                {
                    return AudioList<AudioListGame>.Instance.MeleeWeaponHitBeing;
                }
                else
                {
                    return AudioList<AudioListGame>.Instance.MeleeWeaponHitStructure;
                }
            }
            else
            {
                return AudioList<AudioListGame>.Instance.BeingHitBeing;
            }
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mMeleeSaveState.Target.Value;
        }

        /// <summary>
        /// Returning false keeps the being in this melee attack when it is struck.
        /// </summary>
        public override bool shouldReactToAttack(PhysicalEntity attacker)
        {
            return false;
        }
    }
}

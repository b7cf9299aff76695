/*
 * Drives a human's ranged attack as a cycle held in the save state. startThrow checks weapon,
 * target and range, sets TimeLeft to ThrowDelay and plays the wind-up. When the delay runs out,
 * doThrow launches a missile through the missile manager and sets TimeLeft to ThrowCooldown. After
 * the cooldown, update starts another throw if a hunting tool remains. A target within melee range
 * of a fighting-capable weapon switches the being to BeingStateAttackingMelee. Missile results go
 * to the static onMissileDone, which reads everything it needs from the missile.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateAttackingRanged : BeingState
    {
        private class AttackingSaveState
        {
            public float TimeLeft;
            public EntityRef<PhysicalEntity> Target;
            public bool Attacked = false;
            public bool Thrown = false;
        }

        private AttackingSaveState mAttackingSaveState = new AttackingSaveState();

        /// <summary>
        /// Not saved; it is looked up again in every startThrow.
        /// </summary>
        ResourceType mWeaponType;

        /// <summary>
        /// The held tool object. It is not saved, is created on demand in startThrow, and is
        /// cleared after a spear throw so a fresh one is made next time.
        /// </summary>
        private GameObject mProp;

        /// <summary>
        /// Wind-up time between starting a throw and releasing the missile.
        /// </summary>
        public const float ThrowDelay = 0.5f;

        /// <summary>
        /// Wait after a throw before update tries the next one.
        /// </summary>
        public const float ThrowCooldown = 1.0f;

        private const float MinDistanceForHerbivoreBonus = 8.0f;

        public BeingStateAttackingRanged()
        {
            mSaveState.DerivedState = mAttackingSaveState;
        }

        public static BeingStateAttackingRanged create(PhysicalEntity target)
        {
            BeingStateAttackingRanged beingStateAttackingRanged = new BeingStateAttackingRanged();

            beingStateAttackingRanged.initState(target);

            return beingStateAttackingRanged;
        }

        public void initState(PhysicalEntity target)
        {
            mAttackingSaveState.Target = new EntityRef<PhysicalEntity>(target);
        }

        /// <summary>
        /// A fresh state has TimeLeft 0 and starts the first throw at once. A state restored with
        /// time left only replays the animation and lets update continue the count.
        /// </summary>
        public override void init(Being being)
        {
            base.init(being);

            if (mAttackingSaveState.TimeLeft > 0)
            {
                mBeing.playAnimation(AnimationType.AttackingRanged, UnityEngine.WrapMode.Once, AudioList<AudioListGame>.Instance.AttackRanged);
            }
            else
            {
                startThrow();
            }
        }

        public override void update(float timeStep)
        {
            mAttackingSaveState.TimeLeft -= timeStep;

            // The meaning of the time-out depends on Thrown. After a throw the cooldown is over,
            // so the being throws again or, with no hunting tool, goes idle and drops the prop.
            // Before a throw the wind-up is over, so the missile is released.
            if (mAttackingSaveState.TimeLeft < 0)
            {
                if (mAttackingSaveState.Thrown)
                {
                    Resource weapon = mBeing.findTool(ResourceAttribute.Hunting);

                    if (weapon != null)
                    {
                        startThrow();
                    }
                    else
                    {
                        // This state assumes a Human; the cast throws for any other being.
                        Human human = (Human)mBeing;

                        human.setIdle(AnimationType.Count, 0.0f);
                        human.setActiveProp(null, null, null);
                    }
                }
                else
                {
                    doThrow();
                }
            }
        }

		/// <summary>
		/// Shared delegate created once in doThrow and passed to every throw, so a new one is not
		/// allocated each time.
		/// </summary>
		private static MissileCallback checkMissileDone;
		
        private static void onMissileDone(Missile missile, bool hit)
        {
            PhysicalEntity target = missile.getTarget();
            ResourceType weapon = missile.getWeapon();
            Being attacker = (Being)missile.getAttacker();

            if (hit)
            {
                float bonus = 1;
                Animal animalTarget = target as Animal;

                if (animalTarget != null)
                {
                    // A positive dot product means the animal faces the way the missile flies, so
                    // it is struck from behind; that, or an idle animal, doubles the damage.
                    bool isBeingTargeted = Vector3.Dot(animalTarget.getDirection(), missile.getDirection()) > 0;

                    if (isBeingTargeted || animalTarget.isIdle())
                    {
                        bonus = 2;
                    }
                }

                // For example, bonus 2, efficiency 1, ranged damage 30 and max health 120 give 0.5
                // of the target's health.
                float changeInHealth = bonus * attacker.getEfficiencyRatio() * weapon.getRangedDamage() / target.getMaxHealth();

                if (target.attackDamage(changeInHealth, attacker))
                {
                    Animal animal = target as Animal;

                    if (animal != null)
                    {
                        // The butcher task is added only if the thrower is still active and alive
                        // and is a Resident; hunting knowledge needs only the Resident check.
                        if (attacker.isActive() && attacker.isAlive())
                        {
                            Resident resident = attacker as Resident;

                            if (resident != null)
                            {
                                resident.addButcherTask(animal);
                            }
                        }

                        if (attacker as Resident != null)
                        {
                            KnowledgeManager.CurrentInstance.onAnimalHunted(animal);
                        }
                    }
                }
                else
                {
                    SfxPlayer.Instance.play3D(target.getHitVoice(), target.getPosition());
                }
            }
            else
            {
                // On a miss, a Being target gets the thrower added through addAttacker.
                Being targetBeing = target as Being;

                if (targetBeing != null)
                {
					targetBeing.addAttacker(attacker);
                }
            }

            // Reported as violence on both hits and misses.
            EntityManager.CurrentInstance.onViolence(attacker, target);
        }

        private void startThrow()
        {
            // Looked up again each time, so a tool that was used up or swapped is noticed before
            // throwing.
            mWeaponType = mBeing.findToolType(ResourceAttribute.Hunting);
            PhysicalEntity target = mAttackingSaveState.Target.Value;

            if (mWeaponType != null && target != null && target.isValidAttackTarget())
            {
                Vector3 targetVector = target.getPosition() - mBeing.getPosition();

                Vector3 targetVectorFlat = targetVector.setY(0);
                float distance = targetVectorFlat.magnitude;

                // Melee range check
                if (mWeaponType.getAttribute(ResourceAttribute.Fighting) > 0 && distance < mBeing.getMeleeAttackRange(target, mWeaponType))
                {
                    // A weapon with the Fighting attribute, and a target closer than melee range,
                    // hands control to the melee state.
                    mBeing.setState(BeingStateAttackingMelee.create(target));
                }
                // Ranged range check
                else if (distance < mWeaponType.getRange(ResourceAttribute.Hunting))
                {
                    // Within hunting range: clearing Thrown makes the next time-out release the
                    // missile after ThrowDelay.
                    mAttackingSaveState.Thrown = false;
                    mAttackingSaveState.TimeLeft = ThrowDelay;

                    // Danger is raised only when the target is a Resident.
                    if (target as Resident != null)
                    {
                        AttackManager.CurrentInstance.onDanger(mBeing);
                    }

                    // The prop is kept between throws and is recreated only after a spear throw
                    // has cleared it.
                    if (mProp == null)
                    {
                        mProp = ((Human)mBeing).setToolProp(mWeaponType);
                    }

                    AnimationType attackAnimation = mWeaponType.getAttackRangedAnimation();
                    AnimationType animationType = attackAnimation != AnimationType.Count ? attackAnimation : AnimationType.AttackingRanged;

                    mBeing.playAnimation(animationType, UnityEngine.WrapMode.Once, AudioList<AudioListGame>.Instance.AttackRanged);

                    // The being turns only when the target is farther than 1, so it does not face
                    // a nearly zero-length direction.
                    if (distance > 1.0f)
                    {
                        mBeing.setDirection(targetVector.setY(0).normalized);
                    }
                }
                else
                {
                    // Out of hunting range, or with no weapon or a target that cannot be attacked,
                    // the being goes idle.
                    mBeing.setIdle(AnimationType.Count, 0.0f);
                }
            }
            else
            {
                mBeing.setIdle(AnimationType.Count, 0.0f);
            }
        }

        private void doThrow()
        {
            Human human = (Human)mBeing;

            // Thrown and the cooldown are set before any check, so even with no target the cycle
            // reaches startThrow, which then sets the being idle.
            mAttackingSaveState.Thrown = true;
            mAttackingSaveState.TimeLeft = ThrowCooldown;

            PhysicalEntity target = mAttackingSaveState.Target.Value;

            if (target != null)
            {
                Resource weapon = human.findTool(ResourceAttribute.Hunting);

                if (weapon != null)
                {
                    // No missile is launched without a prop, because the throw starts at the
                    // prop's world position.
                    if (mProp != null)
                    {
                        MissileManager mm = EntityManager.CurrentInstance.getMissileManager();
                        Vector3 origin = mProp.transform.position;
                        Being attacker = mBeing;
                        PhysicalEntity defender = target;
                        ResourceType resourceType = weapon.getResourceType();

						if (checkMissileDone == null) checkMissileDone = onMissileDone;
                        mm.throwAtTarget(origin, attacker, defender, resourceType, checkMissileDone);

                        // A spear leaves the hand with the missile, so the prop is dropped and
                        // startThrow makes a new one.
                        if (weapon.getResourceType().getProjectileType() == ProjectileType.Spear)
                        {
                            mProp = null;
                            human.setActiveProp(null, null, null);
                        }
                    }

                    // When onUsage returns true, the active prop is cleared.
                    if (weapon.onUsage())
                    {
                        mBeing.setActiveProp(null, null, null);
                    }
                }
            }
        }

        public override bool isConcealed()
        {
            return true;
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mAttackingSaveState.Target.Value;
        }

        /// <summary>
        /// The state is interrupted only by an existing, active aggressor within melee range while
        /// the human holds a fighting tool; otherwise the being keeps throwing.
        /// </summary>
        public override bool shouldReactToAttack(PhysicalEntity attacker)
        {
            if (attacker != null && !attacker.isDestroyed() && attacker.isActive())
            {
                Human human = (Human)mBeing;

                if (attacker.distance(mBeing) < mBeing.getMeleeAttackRange(attacker, human.findToolType(ResourceAttribute.Fighting)))
                {
                    if (human.getToolsAttribute(ResourceAttribute.Fighting) > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}

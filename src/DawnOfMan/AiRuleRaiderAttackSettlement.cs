/*
 * Chooses and starts a raider's attack. It takes the closest attacker, or else asks EntityManager
 * for the best target within 50, filtered by whether the weapon can fight and hunt. A raider that
 * can see its target within ranged range shoots; one within melee range strikes. Against a
 * watchtower it takes up a firing spot, and otherwise it walks into range. Any started attack
 * plays a battle cry. onRaiderTarget, which AiRuleRaiderCombat also uses, handles arrival.
 */
using MeldeMex;
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleRaiderAttackSettlement : AiRule
    {
        const float MaxBeingAttackDistamce = 50;

        public AiRuleRaiderAttackSettlement()
        {
        }

        public override bool run(Being being)
        {
            Raider raider = (Raider)being;
            EntityManager entityManager = EntityManager.CurrentInstance;
            // The weapon's resource type supplies the target filters and both ranges below.
            ResourceType weaponType = raider.findWeapon().getResourceType();

            // An entity attacking the raider takes priority over the settlement search.
            PhysicalEntity target = raider.getClosestAttacker();

            if (target == null)
            {
                // A Fighting or Hunting attribute above 0 tells the search whether melee or ranged
                // targets can be attacked.
                target = entityManager.findBestRaiderTarget(raider, MaxBeingAttackDistamce, weaponType.getAttribute(ResourceAttribute.Fighting) > 0, weaponType.getAttribute(ResourceAttribute.Hunting) > 0);
            }

            bool attacking = false;

            if (target != null)
            {
                // Danger is reported for any found target, even if no attack branch runs
                // afterwards.
                AttackManager.CurrentInstance.onDanger(raider);

                // Before choosing an attack, a wall target calls onWallAttacked and a gate target
                // calls onGateAttacked.
                if (target.hasAnyFlag(EntityFlags.Wall))
                {
                    raider.onWallAttacked();
                }
                else if (target.hasAnyFlag(EntityFlags.Gate))
                {
                    raider.onGateAttacked();
                }

                float rangedRange = weaponType.getRange(ResourceAttribute.Hunting);
                float meleeRange = weaponType.getRange(ResourceAttribute.Fighting);
                float distance = target.distance(being);
                // Ranged is tried first and needs a held hunting tool, a distance under the
                // hunting range, and line of sight. Melee needs only a fighting tool and a
                // distance under the fighting range.
                if (being.hasTool(ResourceAttribute.Hunting, false) && distance < rangedRange && being.canSee(target))
                {
                    raider.setState(BeingStateAttackingRanged.create(target));
                    attacking = true;
                }
                else if (being.hasTool(ResourceAttribute.Fighting, false) && distance < meleeRange)
                {
                    raider.setState(BeingStateAttackingMelee.create(target));
                    attacking = true;
                }
                else if (target.hasAnyFlag(EntityFlags.Watchtower) && weaponType.getAttribute(ResourceAttribute.Hunting) > 0)
                {
                    RandomGenerator randomGenerator = RandomGenerator.Instance;

                    Structure wall = entityManager.findNearestStructure(target.getPosition(), EntityFlags.Wall);
                    Vector3 direction;
                    // The raider stands on the line from the tower toward a wall within 0.75 of
                    // the ranged range, or otherwise toward itself.
                    if (wall != null && wall.distance(target) < rangedRange * 0.75f)
                    {
                        direction = (wall.getPosition() - target.getPosition()).normalized;
                    }
                    else
                    {
                        direction = (raider.getPosition() - target.getPosition()).normalized;
                    }

                    // A horizontal vector perpendicular to the approach line, used to shift the
                    // spot sideways by -3 to 3.
                    Vector3 tangent = Vector3.Cross(direction, Constants.Vector3Up);

                    // For example, a ranged range of 20 puts the spot 17.5 to 19 from the tower
                    // before the sideways shift and the snap to a dry node.
                    NavigationNode node = entityManager.getNavigationGraph().findNearestDryNode(target.getPosition() + direction * randomGenerator.range(rangedRange - 2.5f, rangedRange - 1.0f) + tangent * randomGenerator.range(-3,3));
                    // If no node is found, attacking stays false and run returns false.
                    if (node != null)
                    {
                        raider.goAttack(target, node.getPosition() + RandomGenerator.Instance.rangeFlatVector(0.75f), this);
                        attacking = true;
                    }
                }
                else
                {
                    // Mobile targets are chased at a sprint, and immobile ones are approached with
                    // no move flags.
                    MoveFlags moveFlags = target.isMobile() ? MoveFlags.Sprint : MoveFlags.None;
                    raider.goAttack(target, weaponType, this, moveFlags);
                    attacking = true;
                }
            }

            if (attacking)
            {
                raider.playBattlecrySound(target);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the nearer of two entities by squared distance, or the other one when either is
        /// null. Ties go to target2.
        /// </summary>
        private PhysicalEntity chooseTarget(Being being, PhysicalEntity target1, PhysicalEntity target2)
        {
            Vector3 position = being.getPosition();
            if (target1 == null)
            {
                return target2;
            }
            else if (target2 == null)
            {
                return target1;
            }
            else if ((target1.getPosition() - position).sqrMagnitude < (target2.getPosition() - position).sqrMagnitude)
            {
                return target1;
            }
            else
            {
                return target2;
            }
        }

        override public void onTarget(Being being)
        {
            onRaiderTarget(being, this);
        }

        /// <summary>
        /// On arrival, a visible target that is a valid attack target is attacked. One out of sight
        /// is approached again to 2.5 closer than its current distance when the raider has hunting
        /// tools; otherwise the raider idles. Unlike onCombatTarget, this also requires an active
        /// being and uses isValidAttackTarget in place of isAlive.
        /// </summary>
        public static void onRaiderTarget(Being being, AiRule rule)
        {
            Human human = (Human)being;
            Resource tool = human.findWeapon();

            PhysicalEntity target = being.getTargetEntity();
            if (human != null && human.isActive() && tool != null && target != null && target.isValidAttackTarget())
            {
                if (human.canSee(target))
                {
                    human.attack(target);
                }
                else if (human.hasToolsAttribute(ResourceAttribute.Hunting))
                {
                    human.goAttack(target, human.distance(target) - 2.5f, 30, rule);
                }
                else
                {
                    being.setIdle(AnimationType.Count);
                }
            }
            else
            {
                being.setIdle(AnimationType.Count);
            }
        }
    }
}

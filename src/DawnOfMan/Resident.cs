/*
 * A settlement human whose long AI rule list covers combat, needs, tasks, gear, storage and player
 * commands. Its overrides add a missing-tool warning and a death report with a morale loss.
 * addButcherTask replaces any task on an animal with a butchering task and hands it to suitable
 * members of this resident's current task group. Pregnancy needs spare resident capacity, and
 * birth is only allowed while the resident is not active.
 */
using UnityEngine;
using System;
using System.Linq;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Represents a human in the Settlement or that was at some point in a Settlement.
    /// A "resident" is defined as someone that has, or has had at some point, a home in
    /// the Setllement that they are currently residing in today
    /// </summary>
    /// 
    public class Resident : Human
    {
        public Resident()
        {

        }

        /// <summary>
        /// Returns true when any need looks unmet: hydration or nutrition at minimum, morale under
        /// 0.5, or health below full. A resident with full needs, morale 0.6 and health just under
        /// max still returns true.
        /// </summary>
        public bool anyMinStats()
        {
            if(getHydration().isMin())
                return true;
            else if(getNutrition().isMin())
                return true;
            else if(getMorale().getValue() < 0.5f)
                return true;
            else if(!getHealth().isMax())
                return true;
            else
                return false;
        }

        public override OutfitColors getOutfitColors()
        {
            return getOutfitColorSet().Resident;
        }

        public override void createAiRules(AiRuleList ruleList)
        {
            // Drink, Eat and GoGetResourceToEat are each added twice, with 0.25 early in the list
            // and 1 later. TaskMeetup and TaskFinalize appear first as DirectOnly and later as
            // All, so each pair sits at two positions in the list.
            ruleList.add(new AiRuleCombat());
            ruleList.add(new AiRuleTaskMeetup(TaskType.DirectOnly));
            ruleList.add(new AiRuleTaskFinalize(TaskType.DirectOnly));
            ruleList.add(new AiRuleDrink(0.25f));
            ruleList.add(new AiRuleEat(0.25f));
            ruleList.add(new AiRuleGoGetResourceToEat(0.25f));
            ruleList.add(new AiRuleGoGetWeapons(ResourceAttribute.Fighting));
            ruleList.add(new AiRuleGoGetWeapons(ResourceAttribute.Hunting));
            ruleList.add(new AiRuleCombatPositions());
            ruleList.add(new AiRuleCelebrate());
            ruleList.add(new AiRuleGoGetOutfit());
            ruleList.add(new AiRuleDrink(1));
            ruleList.add(new AiRuleShelter());
            ruleList.add(new AiRuleEat(1));
            ruleList.add(new AiRuleRest());
            ruleList.add(new AiRuleGoGetResourceToEat(1));
            ruleList.add(new AiRuleGoReturnWarmOutfit());
            ruleList.add(new AiRuleDrinkAlcohol());
            ruleList.add(new AiRuleRecoverMorale());
            ruleList.add(new AiRuleGoGetDefaultItems());
            ruleList.add(new AiRuleTaskMeetup(TaskType.All));
            ruleList.add(new AiRuleTaskGetTool());
            ruleList.add(new AiRuleTaskFinalize(TaskType.All));
            ruleList.add(new AiRuleTaskGetResource());
            ruleList.add(new AiRuleTaskDeliverResource());
            ruleList.add(new AiRuleGoGetBetterItems());
            ruleList.add(new AiRuleBringTransportToTown());
            ruleList.add(new AiRuleGoGetTransport());
            ruleList.add(new AiRuleGoGetResourceToStore());
            ruleList.add(new AiRuleGoStoreResource());
            ruleList.add(new AiRuleWander());
            ruleList.add(new CommandAttack());
            ruleList.add(new CommandEnterStructure());
            ruleList.add(new CommandPickUpResource());
            ruleList.add(new CommandGetTransport());
            
        }

        public override string getAiRuleId()
        {
            return "Residents";
        }

        protected override WarningSign calculateWarningSign(ref Color color)
        {
            // WarningSign.Count stands for no warning. The tool warning therefore shows only when
            // the base found nothing to flag, the resident is alive and older than Young, and it
            // contains nothing flagged Tool.
            var warning = base.calculateWarningSign(ref color);
            if(isAlive())
            {
                if(warning == WarningSign.Count)
                {
                    if(mBeingSaveState.Age > Age.Young)
                    {
                        if(!containsAny(EntityFlags.Tool))
                        {
                            warning = WarningSign.Tools;
                            color = GuiSettings.Instance.BarYellow;
                        }
                    }
                }
            }

            return warning;
        }

        public override void onDeath(DeathType deathType, Being attacker)
        {
            base.onDeath(deathType, attacker);

            clearTask();
            // The lower-cased death type name selects both the named message, filled with this
            // resident's name and the attacker's name, and the general humans message. A null
            // attacker fills in an empty name.
            string deathTypeString = Util.camelCaseToLowerCase(deathType.ToString());
            string attackerName = attacker == null ? "" : attacker.getName();
            string messageKey = "message_death_" + deathTypeString;
            string message = StringList.get(messageKey, getName(), attackerName);
            string humansMessage = StringList.get("message_humans_death_" + deathTypeString);

            TransientSingleton<MessageLog>.CurrentInstance.add(message, humansMessage, GlobalResources.getIcon(Icon.Death), getIcon(), getPosition(), MessageFlags.Negative | MessageFlags.Condensable);

            // Resident morale is offset by a negative amount at this position, the counterpart of
            // the positive offset Raider applies when it dies.
            TransientSingleton<EntityManager>.CurrentInstance.offsetResidentMorale(getPosition(), 20, -.2f);
        }

        public void addButcherTask(Animal targetAnimal)
        {
            if (targetAnimal != null)
            {
                TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
                TaskTarget target = new TaskTarget(targetAnimal);
                // Nothing happens when a butchering task already targets this animal, so repeated
                // calls don't stack tasks.
                if (!taskManager.anyTasksTargeting<TaskButcher>(target))
                {
                    EntityList<Human> activePerformers = null;
                    // Performers are copied from this resident's current task before cancelTasks
                    // runs, so the loop works from the group as it stood. With no current task,
                    // nobody is assigned and the new task starts empty.
                    Task task = getTask();
                    if (task != null)
                    {
                        activePerformers = new EntityList<Human>(task.getPerformers());
                    }

                    taskManager.cancelTasks(target);
                    TaskButcher taskButcher = taskManager.createEntityTask<TaskButcher>(targetAnimal);
                    int maxPerformers = taskButcher.getMaxPerformers();
                    int numPerformers = 0;
                    if(activePerformers != null)
                    {
                        for (int i = 0; i < activePerformers.Count; ++i)
                        {
                            Human performer = activePerformers[i];
                            if(performer != null)
                            {
                                // A performer joins only if it has a butchering tool and no task
                                // at that point. With a max of 2 and four eligible performers, the
                                // first two in list order are assigned and the loop stops.
                                if (performer.hasTool(ResourceAttribute.Butchering, false))
                                {
                                    if (performer.getTask() == null)
                                    {
                                        performer.setTask(taskButcher);
                                        if (performer.isActive() && performer.isAlive())
                                        {
                                            // Performers that are not active or not alive still
                                            // receive the task, just without the setIdle call.
                                            performer.setIdle(AnimationType.Count, 0);
                                        }
                                        ++numPerformers;
                                        if (numPerformers >= maxPerformers)
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stat decay is paused while the resident is recovering.
        /// </summary>
        protected override bool canDecayStats() => !isRecovering();

        public override bool canGetPregnant()
        {
            return TransientSingleton<EntityManager>.CurrentInstance.hasResidentCapacity();
        }

        public override bool canGiveBirth()
        {
            return !isActive();
        }
    }
}

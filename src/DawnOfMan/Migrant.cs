/*
 * Turns a neutral newcomer into a settler. It walks toward the settlement and, on arrival, the
 * entity manager swaps it for a Resident, which the knowledge manager and the message log then
 * receive.
 */
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// New human arriving on the map. Turned into a resident once it reaches the settlement.
    /// </summary>
    public class Migrant : Human
    {
        public Migrant() => mSaveState.Team = Team.Neutral;

        public override void createAiRules(AiRuleList ruleList)
        {
            ruleList.add(new AiRuleGoSettlement());
        }

        public override string getAiRuleId()
        {
            return "Migrants";
        }

        public override OutfitColors getOutfitColors()
        {
            return getOutfitColorSet().Migrant;
        }

        public override void onArrivedSettlement()
        {
            // The Resident returned here, not this Migrant, is what the knowledge manager and the
            // message log calls below receive.
            var resident = TransientSingleton<EntityManager>.CurrentInstance.morphBeing<Resident>(this);
            TransientSingleton<KnowledgeManager>.CurrentInstance.onNewResident(resident);
            TransientSingleton<MessageLog>.CurrentInstance.add(StringList.get("message_new_migrant"), getIcon(), resident.getPosition(), MessageFlags.Condensable);
        }

        public override bool canHaveSlots()
        {
            return false;
        }

        public override bool hasStat(StatType statType) => statType == StatType.Health;
    }
}

/*
 * A neutral visiting trader that records where it spawned as its leave position and rolls one of
 * three commission levels. It builds a randomised stock of resources, domestic animals and techs
 * the first time its products are requested. A trader given a parent defers to that parent for
 * done state, stock and the trade panel, and it stays silent on arrival. Idle time accumulates
 * while the trader waits, and it is marked done once that time passes the wait constant or a trade
 * completes. Leaving and dying both destroy its mount and transport.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class Trader : Human
    {
        public class TraderSaveState
        {
            public Vector3 LeavePosition;
            public Commission Commission;
            /// <summary>
            /// EquivalentOutfit is assigned only in getModel and is read by getOutfitColorSet, so
            /// colors follow the outfit picked by the most recent model request.
            /// </summary>
            public EntityTypeRef<ResourceType> EquivalentOutfit;
            public bool Done = false;
            /// <summary>
            /// Products stays null until getTradeProducts first computes and caches the stock.
            /// </summary>
            public EntityAmounts Products = null;
            public float IdleTime = 0;
            /// <summary>
            /// An empty reference means this trader is the parent; otherwise several queries are
            /// forwarded to the referenced trader.
            /// </summary>
            public EntityRef<Trader> ParentTrader = new EntityRef<Trader>();
        }

        /// <summary>
        /// Indexed by the Commission value, so commission 2 maps to 0.5.
        /// </summary>
        private static readonly float[] CommissionValues = new float[]
        {
            0.3f, 0.4f, 0.5f
        };

        private TraderSaveState mTraderSaveState = new TraderSaveState();

        public Trader()
        {
            mSaveState.Team = Team.Neutral;
            mHumanSaveState.DerivedState = mTraderSaveState;
        }

        public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
        {
            base.initState(entityId, entityType, parameters);

            mTraderSaveState.LeavePosition = parameters.getPosition();
            // The rolled value must stay within 0 to 2, because getCommissionValue uses it as an
            // index into CommissionValues.
            mTraderSaveState.Commission = (Commission)Singleton<RandomGenerator>.Instance.range(0, 3);
        }

        public override void createAiRules(AiRuleList ruleList)
        {
            ruleList.add(new AiRuleLeave());
            ruleList.add(new AiRuleGoSettlement());
            ruleList.add(new AiRuleTraderUnclip());
        }

        public override string getSubtitle()
        {
            return StringList.get("trader");
        }

        public override string getAiRuleId()
        {
            return "Traders";
        }

        public override OutfitColors getOutfitColors()
        {
            return getOutfitColorSet().Trader;
        }

        protected override OutfitColorSet getOutfitColorSet()
        {
            // The outfit resource's own color set wins; only when it has none is the human type's
            // set for the outfit's era used.
            OutfitColorSet tribePersonality = mTraderSaveState.EquivalentOutfit.Value.getOutfitColorSet();
            if (tribePersonality != null)
                return tribePersonality;
            return getHumanType().getOutfitColorSet(mTraderSaveState.EquivalentOutfit.Value.getOutfitEra());
        }

        public bool isDone()
        {
            // A child trader reports the parent's Done flag and ignores its own.
            if(mTraderSaveState.ParentTrader.Value != null)
                return mTraderSaveState.ParentTrader.Value.mTraderSaveState.Done;
            return mTraderSaveState.Done;
        }

        public Vector3 getLeavePosition()
        {
            return mTraderSaveState.LeavePosition;
        }

        public override bool canHaveSlots()
        {
            return false;
        }

        public override void tick(float timeStep)
        {
            base.tick(timeStep);

            if(isIdle())
            {
                // IdleTime is not reset anywhere in this class, so it sums every idle stretch.
                // Once it is past TraderWaitTime, done runs again on each further idle tick.
                mTraderSaveState.IdleTime += timeStep;
                if(mTraderSaveState.IdleTime > GameplayConstants.TraderWaitTime)
                {
                    done();
                }
            }
        }

        public override UnityEngine.GameObject getModel()
        {
            string bodyOutfitId;
            // The outfit depends on era and current temperature. In the metal age it is wool below
            // 15 and linen otherwise; earlier it is skins below 15 and leather otherwise. The
            // choice is stored in the save state on every call.
            if(TransientSingleton<KnowledgeManager>.CurrentInstance.getSuperEra() == SuperEra.MetalAge)
            {
                if(TransientSingleton<SeasonManager>.CurrentInstance.getTemperature() < 15f)
                {
                    bodyOutfitId = "wool_outfit";
                }
                else
                {
                    bodyOutfitId = "linen_outfit";
                }
            }
            else
            {
                if (TransientSingleton<SeasonManager>.CurrentInstance.getTemperature() < 15f)
                {
                    bodyOutfitId = "skins_outfit";
                }
                else
                {
                    bodyOutfitId = "leather_outfit";
                }
            }
            mTraderSaveState.EquivalentOutfit = new EntityTypeRef<ResourceType>(TransientSingleton<EntityTypeManager>.CurrentInstance.findById(bodyOutfitId));

            // The model variant is the outfit id passed through lowerCaseToCamelCase with every
            // "Outfit" substring removed.
            return getHumanType().getModel(mBeingSaveState.Age, mBeingSaveState.Gender, Util.lowerCaseToCamelCase(mTraderSaveState.EquivalentOutfit.getId()).Replace("Outfit", ""));
        }

        public override void onArrivedSettlement()
        {
            // Only a parent trader announces its arrival, so a group produces one message.
            if(mTraderSaveState.ParentTrader.Value == null)
                TransientSingleton<MessageLog>.CurrentInstance.add(StringList.get("trader_arrived"), GlobalResources.getIcon(Icon.Trade), getIcon(), this, MessageFlags.Important);
        }

        public override bool hasStat(StatType statType) => statType == StatType.Health;

        public override void onSelected()
        {
            // The trade panel opens only outside primal vision and while idle, and it opens for
            // the parent whenever there is one.
            if (!TransientSingleton<PrimalVisionManager>.CurrentInstance.isEnabled())
            {
                if (isIdle())
                {
                    Trader trader = mTraderSaveState.ParentTrader.Value;
                    if (trader == null)
                        trader = this;
                    TransientSingleton<GameGuiManager>.CurrentInstance.requestShowTradePanel(trader);
                }
            }
        }

        public EntityAmounts getTradeProducts()
        {
            Trader trader = mTraderSaveState.ParentTrader.Value;
            // This recurses up the parent chain, so the whole group shares one stock that is
            // computed once and then kept in the save state.
            if (trader != null)
                return trader.getTradeProducts();
            if (mTraderSaveState.Products == null)
                mTraderSaveState.Products = calculateTradeAmounts();
            return mTraderSaveState.Products;
        }

        private EntityAmounts calculateTradeAmounts()
        {
            EntityAmounts products = new EntityAmounts();
            addResourceProducts(products);
            addAnimalProducts(products);
            // Techs are offered only when knowledge is enabled; resources and animals are always
            // attempted.
            if (TransientSingleton<KnowledgeManager>.CurrentInstance.isKnowledgeEnabled())
                addTechProducts(products);
            return products;
        }

        private void addResourceProducts(EntityAmounts amounts)
        {
            RandomGenerator rand = RandomGenerator.Instance;
            Era currentEra = TransientSingleton<KnowledgeManager>.CurrentInstance.getEra();
            List<EntityType> resourceList = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<ResourceType>();
            List<ResourceType> tradableResources = new List<ResourceType>();
            for(int i = 0; i < resourceList.Count; ++i)
            {
                ResourceType resourceType = (ResourceType)resourceList[i];
                if (canTrade(resourceType))
                    tradableResources.Add(resourceType);
            }

            // Picks a count with range(5, 10) and draws that many times from the tradable list
            // with repeats allowed. Each draw adds range(1, 5) of the chosen resource.
            int numResources = rand.range(5, 10);
            for(int i = 0; i < numResources; ++i)
            {
                ResourceType currentResource = tradableResources[rand.range(0, tradableResources.Count)];
                amounts.add(currentResource, rand.range(1,5));
            }

            // Resources forced for the current era are added on top, without the canTrade filter.
            for(int i = 0; i < resourceList.Count; ++i)
            {
                ResourceType resourceType = (ResourceType)resourceList[i];
                if(resourceType.getForceTraderEra() == currentEra)
                    amounts.add(resourceType, rand.range(1,5));
            }
        }

        private bool canTrade(ResourceType resourceType)
        {
            if (!resourceType.isTradeable())
                return false;
            Era currentEra = TransientSingleton<KnowledgeManager>.CurrentInstance.getEra();
            if (!resourceType.isValidTradeEra(currentEra))
                return false;
            // Resources with a positive max attribute or in the Metal subcategory need at least 10
            // produced first: a count of 9 excludes them, while 10 allows them.
            if(resourceType.getMaxAttribute() > 0 || resourceType.getSubCategory() == SubCategory.Metal)
            {
                if (TransientSingleton<KnowledgeManager>.CurrentInstance.getProducedResourceCount(resourceType) < 10)
                    return false;
            }
            return true;
        }

        private void addAnimalProducts(EntityAmounts amounts)
        {
            RandomGenerator rand = RandomGenerator.Instance;
            EntityType stablesType = TransientSingleton<EntityTypeConstants>.CurrentInstance.getStablesType();
            int stablesCount = TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(stablesType);
            // Animals are offered only when at least one stables exists. Only domesticated
            // variants of animals whose domestication tech is unlocked, and which lack the
            // Untradeable flag, are eligible.
            if (stablesCount > 0)
            {
                List<EntityType> animalList = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<AnimalType>();
                List<AnimalType> tradableAnimals = new List<AnimalType>();
                for (int i = 0; i < animalList.Count; ++i)
                {
                    AnimalType animalType = (AnimalType)animalList[i];
                    TechType domesitcationTech = animalType.getDomesticationTech();
                    if (animalType.getDomesticationTech() != null)
                    {
                        if (TransientSingleton<EntityManager>.CurrentInstance.isTechUnlocked(domesitcationTech))
                        {
                            AnimalType domesticVariant = animalType.getDomesticatedVariant();
                            if (!domesticVariant.hasAnyFlag(EntityFlags.Untradeable))
                                tradableAnimals.Add(domesticVariant);
                        }
                    }
                }
                if (tradableAnimals.Count > 0)
                {
                    // The rolled value is used as an index, so exactly one animal type is chosen
                    // and given range(1, 6) of it.
                    int numAnimals = rand.range(0, tradableAnimals.Count);
                    amounts.add(tradableAnimals[numAnimals], rand.range(1, 6));
                }
            }
        }

        private void addTechProducts(EntityAmounts amounts)
        {
            RandomGenerator rand = RandomGenerator.Instance;
            Era currentEra = TransientSingleton<KnowledgeManager>.CurrentInstance.getEra();
            List<EntityType> techList = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<TechType>();
            List<TechType> tradableTechs = new List<TechType>();
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            for (int i = 0; i < techList.Count; ++i)
            {
                TechType techType = (TechType)techList[i];
                // A tech qualifies when its requirements are met, its era is no later than the
                // current one, it is still locked, it lacks the EraTech flag and it needs under 20
                // knowledge.
                if (TransientSingleton<EntityManager>.CurrentInstance.areRequirementsMet(techType))
                {
                    if (techType.getEra() <= currentEra)
                    {
                        if (!entityManager.isTechUnlocked(techType) && !techType.hasAnyFlag(EntityFlags.EraTech))
                        {
                            if (techType.getKnowledgeRequired() < 20)
                                tradableTechs.Add(techType);
                        }
                    }
                }
            }
            // At most one tech is added, with amount 1, and only when randomBool succeeds and a
            // candidate exists.
            if (rand.randomBool())
            {
                if (tradableTechs.Count > 0)
                {
                    int numTechs = rand.range(0, tradableTechs.Count);
                    amounts.add(tradableTechs[numTechs], 1);
                }
            }
        }

        public void onTradeCompleted()
        {
            done();
        }

        private void done()
        {
            // The message log drops this trader as a target before Done is set.
            TransientSingleton<MessageLog>.CurrentInstance.clearTarget(this);
            mTraderSaveState.Done = true;
        }

        public void setParentTrader(Trader trader)
        {
            mTraderSaveState.ParentTrader.Value = trader;
        }

        public override void onDeath(DeathType deathType, Being attacker)
        {
            destroyAttachments();
            base.onDeath(deathType, attacker);
        }

        public void leave()
        {
            destroyAttachments();
            TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);
        }

        private void destroyAttachments()
        {
            // When mounted, the transport is taken from the mount instead of from the trader. The
            // mount is detached from everything, then the trader is, and the transport is
            // destroyed before the mount.
            Transport transport = getAttached<Transport>();
            Animal mount = getAttached<Animal>();
            if(mount != null)
            {
                transport = mount.getAttached<Transport>();
                mount.detachAll();
            }
            detachAll();
            if (transport != null)
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(transport);
            if (mount != null)
                TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(mount);
        }

        protected override WarningSign calculateWarningSign(ref Color color)
        {
            // Only an idle parent trader shows the yellow trade sign. Count means no sign, and the
            // base warnings are never consulted.
            if (isIdle() && mTraderSaveState.ParentTrader.Value == null)
            {
                color = GuiSettings.Instance.BarYellow;
                return WarningSign.Trade;
            }
            return WarningSign.Count;
        }

        public float getCommissionValue()
        {
            return CommissionValues[(int)mTraderSaveState.Commission];
        }

        public Commission getCommission()
        {
            return mTraderSaveState.Commission;
        }

        public Trader getParentTrader()
        {
            return mTraderSaveState.ParentTrader.Value;
        }
    }
}

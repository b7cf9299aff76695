/*
 * Builds the in-game help as a graph of topics, each with a title, description, icon and groups of
 * links that name other topics by id. HelpManager.init must run before anything else: it creates
 * the main topic and fills its groups with general pages, hand-written topics, entity-type
 * catalogues and plant pages, and registers every topic in the shared HelpData. Entity pages come
 * from the EntityTypeManager, plant pages from the terrain's tree prototypes, and all text comes
 * from StringList keys built from topic ids. HelpCategory orders the category pages, and
 * StringCounter caches an IntCounter's value as display text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Turns an IntCounter's value into display text, rebuilding the cached string only when the
    /// count differs from the last one it formatted.
    /// </summary>
    public class StringCounter
    {
        private IntCounter mIntCounter;
        private bool mAddSpaceInSingleDigits;
        /// <summary>
        /// Starts at 0 to match the initial text " 0", so a first read of zero needs no rebuild.
        /// </summary>
        private int mCount = 0;
        /// <summary>
        /// Cached text returned on every call; it only changes inside the count check below.
        /// </summary>
        private string mStringCount = " 0";
        private const float Period = 1.392f;
        private float mTime = 0.0f;

        public StringCounter(IntCounter intCounter,
            bool addSpaceInSingleDigits = true)
        {
            this.mIntCounter = intCounter;
            this.mAddSpaceInSingleDigits = addSpaceInSingleDigits;
        }

        /// <summary>
        /// Returns the cached text without touching the counter until real time passes mTime +
        /// Period (mTime starts at 0). After that it compares the count with mCount and reformats
        /// only on a change.
        /// </summary>
        public string getCountString()
        {
            float currentTime = Time.realtimeSinceStartup;

            if (currentTime > mTime + Period)
            {
                EntityManager entityManager = EntityManager.CurrentInstance;
                int count = this.mIntCounter.getCount();

                // Only update the string count if the count has changed
                if (count != this.mCount)
                {
                    this.mCount = count;
                    this.mStringCount = this.mCount.ToString();

                    // With padding on, one-character results get a leading space so one- and
                    // two-digit counts take the same width: 7 becomes " 7", 12 stays "12", and -3
                    // stays "-3" because it is already two characters long.
                    if (this.mAddSpaceInSingleDigits)
                    {
                        if (this.mStringCount.Length == 1)
                        {
                            this.mStringCount = " " + this.mStringCount;
                        }
                    }
                }
            }

            return this.mStringCount;
        }

        /// <summary>
        /// Reads the counter directly and skips the cached text, so it can differ from what
        /// getCountString last returned.
        /// </summary>
        public int getCount()
        {
            return this.mIntCounter.getCount();
        }
    }

    /// <summary>
    /// Pairs a category topic with a sort key, so that List.Sort in addEntityTypes orders category
    /// links by order rather than by the order in which they were found.
    /// </summary>
    public class HelpCategory : IComparable<HelpCategory>
    {
        private HelpTopic mTopic = null;
        private int mOrder = 0;

        public HelpCategory(HelpTopic topic, int order)
        {
            this.mTopic = topic;
            this.mOrder = order;
        }

        /// <summary>
        /// Sorts by ascending order value: orders 2 and 5 give -3, so the category with order 2
        /// comes first.
        /// </summary>
        public int CompareTo(HelpCategory other)
        {
            return this.mOrder - other.mOrder;
        }

        public string getId()
        {
            return this.mTopic.getId();
        }

        public HelpTopic getTopic()
        {
            return this.mTopic;
        }
    }

    /// <summary>
    /// Owns the help content for the current session. init fills mHelpData, and the lookup methods
    /// at the end read from it.
    /// </summary>
    public class HelpManager : TransientSingleton<HelpManager>
    {
        /// <summary>
        /// Stays null until init runs, so getMainTopic, findTopic and the addTopic overloads all
        /// depend on init having been called first.
        /// </summary>
        private HelpData mHelpData = null;

        public HelpManager()
        {
        }

        /// <summary>
        /// Builds the whole help tree in a fixed order: the main topic, then the general, topics,
        /// advanced_topics and entities groups, each added to the main topic before it is filled.
        /// Links are plain id strings, so "tools" can link to "crafting" before the crafting topic
        /// itself is added.
        /// </summary>
        public void init(EntityTypeManager entityTypeManager)
        {
            HelpTopic mainTopic = new HelpTopic("main",
                StringList.get("help_main_title"),
                StringList.get("help_main_description"), null,
                GlobalResources.getIcon(Icon.Help),
                HelpFlags.ExtraSpacing);
            // The main topic is registered as a normal topic as well, so findTopic("main") can
            // find it like any other page.
            mHelpData = new HelpData();
            mHelpData.setMainTopic(mainTopic);
            mHelpData.addTopic(mainTopic);

            // Each group is attached to the main topic first and then filled, so the groups appear
            // on the main page in the order they are created here.
            HelpLinkGroup generalGroup = new HelpLinkGroup("general");
            mainTopic.addLinkGroup(generalGroup);
            this.addControls(generalGroup);
            this.addLoadingHints(generalGroup);
            // Topic ids decide the StringList keys, so "customizable_panels" reads its title from
            // "help_customizable_panels_title" and its description from
            // "help_customizable_panels_description".
            this.addTopic(generalGroup, "customizable_panels", Icon.QuickPanelShow);

            HelpLinkGroup topicsGroup = new HelpLinkGroup("topics");
            mainTopic.addLinkGroup(topicsGroup);
            this.addTopic(topicsGroup, "human_status", Icon.Stats,
                new string[] { "health", "nutrition", "hydration", "rest", "temperature", "stamina", "morale" });
            this.addTopic(topicsGroup, "tools", Icon.Tools,
                new string[] { "crafting", "category_tool" });
            this.addTopic(topicsGroup, "hunting", GlobalResources.getContextIcon(ContextActionType.Hunt),
                new string[] { "animals", "raw_meat", "bone", "raw_skin", "foods" });
            this.addTopic(topicsGroup, "crafting", GlobalResources.getContextIcon(ContextActionType.Repair),
                new string[] { "work_area", "resource_limits", "resources", "crafter", "tools" });
            this.addTopic(topicsGroup, "knowledge", Icon.Techs,
                new string[] { "techs" });
            this.addTopic(topicsGroup, "foods", Icon.Food,
                new string[] { "raw_fish", "raw_meat", "dry_fish", "cured_meat", "berries", "fruit",
                "nuts", "pulses", "grain", "flour", "bread" });
            this.addTopic(topicsGroup, "clothing", Icon.ClothingWarm,
                new string[] { "skins_outfit", "leather_outfit", "wool_outfit", "linen_outfit",
                "crafter", "outfitter", "temperature" });
            this.addTopic(topicsGroup, "farming", GlobalResources.getIcon(Icon.Plant),
                new string[] { "cereal_domestication", "pulse_domestication",
                "grain", "pulses", "plants" });
            this.addTopic(topicsGroup, "domestic_animals", GlobalResources.getIcon(Icon.DomesticAnimals),
                new string[] { "water", "straw", "grain", "dog_domestication", "goat_domestication", 
                "sheep_domestication", "pig_domestication", "cattle_domestication", "donkey_domestication",
                "horse_domestication" });

            HelpLinkGroup advancedTopicsGroup = new HelpLinkGroup("advanced_topics");
            mainTopic.addLinkGroup(advancedTopicsGroup);
            this.addTopic(advancedTopicsGroup, "work_area", Icon.WorkArea,
                new string[] { "crafting", "resource_limits" });
            this.addTopic(advancedTopicsGroup, "resource_limits", Icon.ResourceLimits,
                new string[] { "work_area", "crafting" });
            this.addTopic(advancedTopicsGroup, "defense", Icon.Defense,
                new string[] { "buildable_category_defensive" });
            this.addTopic(advancedTopicsGroup, "resource_decay", Icon.Decay,
                new string[] { "resource_limits", "crafting", "foods" });
            this.addTopic(advancedTopicsGroup, "transport", GlobalResources.getBuildableCategoryIcon(BuildableCategory.Transport),
                new string[] { "sledge", "cart", "log", "stone", "copper_ore", "tin_ore", "iron_ore" });
            this.addTopic(advancedTopicsGroup, "workload", Icon.Tasks,
                new string[] { "work_area", "resource_limits" });
            this.addTopic(advancedTopicsGroup, "human_roles", Icon.Humans,
                new string[] { "tools", "crafting", "farming" });
            this.addTopic(advancedTopicsGroup, "fuel", Icon.Fuel,
                new string[] { "hearth", "hut", "roundhouse", "oven", "sticks", "log" });
            this.addTopic(advancedTopicsGroup, "conditions", Icon.Condition,
                new string[] { "health", "nutrition" });
            // A null link group registers the page without a link from the main page. These status
            // pages are reached through see-also links, such as the ones listed for "human_status"
            // above.
            this.addTopic(null, "health", Icon.Health,
                new string[] { "human_status", "conditions" });
            this.addTopic(null, "nutrition", Icon.Food,
                new string[] { "human_status", "foods", "health" });
            this.addTopic(null, "hydration", Icon.Water,
                new string[] { "human_status", "water", "health" });
            this.addTopic(null, "rest", Icon.Rest,
                new string[] { "human_status", "tent", "hut", "roundhouse" });
            this.addTopic(null, "temperature", Icon.Temperature,
                new string[] { "human_status", "health", "tent", "hut", "roundhouse" });
            this.addTopic(null, "stamina", Icon.Stamina,
                new string[] { "human_status" });
            this.addTopic(null, "morale", Icon.Morale,
                new string[] { "human_status", "beer", "buildable_category_spiritual" });

            // One catalogue page per entity kind, each split into category pages; see the
            // list-taking addEntityTypes overload below.
            HelpLinkGroup entitiesGroup = new HelpLinkGroup("entities");
            mainTopic.addLinkGroup(entitiesGroup);
            this.addEntityTypes<StructureType>("structure", entityTypeManager,
                entitiesGroup, GlobalResources.getIcon(Icon.Structures));
            this.addEntityTypes<ResourceType>("resource", entityTypeManager,
                entitiesGroup, GlobalResources.getIcon(Icon.Resources));
            this.addEntityTypes<TechType>("tech", entityTypeManager,
                entitiesGroup, GlobalResources.getIcon(Icon.Techs));
            this.addEntityTypes<AnimalType>("animal", entityTypeManager,
                entitiesGroup, GlobalResources.getIcon(Icon.Animals));
            this.addEntityTypes<TransportType>("transport", entityTypeManager,
                entitiesGroup, GlobalResources.getBuildableCategoryIcon(BuildableCategory.Transport));
            // Plants come from terrain tree prototypes rather than from the EntityTypeManager, so
            // they need their own builder.
            this.addPlants("plants", entitiesGroup);
        }

        private void addEntityTypesInverted<T>(string name, EntityTypeManager entityTypeManager,
            HelpLinkGroup linkGroup, Texture2D icon) where T : EntityType
        {
            List<EntityType> types = entityTypeManager.getTypeEntities<T>();

            for (int i = 0; i < types.Count; ++i)
            {
                types.RemoveAt(i);
                --i;
            }

            this.addEntityTypes<T>(types, name, entityTypeManager, linkGroup, icon);
        }

        /// <summary>
        /// Gets every entity type of kind T from the manager and passes the list to the builder
        /// that creates the pages.
        /// </summary>
        private void addEntityTypes<T>(string name, EntityTypeManager entityTypeManager,
            HelpLinkGroup linkGroup, Texture2D icon) where T : EntityType
        {
            List<EntityType> types = null;
            types = entityTypeManager.getTypeEntities<T>();

            this.addEntityTypes<T>(types, name, entityTypeManager, linkGroup, icon);
        }

        /// <summary>
        /// Creates the "plants" page and gives it one link group per plant family. Each group is
        /// filled with every tree prototype that yields one of the listed resource ids.
        /// </summary>
        private void addPlants(string name, HelpLinkGroup linkGroup)
        {
            HelpTopic topic = new HelpTopic(name, StringList.get("plants"), StringList.get("help_plants_description"),
                null, GlobalResources.getIcon(Icon.Plant), HelpFlags.ExtraSpacing);
            mHelpData.addTopic(topic);
            linkGroup.addLink(topic.getId());

            // The single-string overload wraps the resource in a one-element array, so "cereals"
            // collects plants whose produced resources contain "grain".
            this.addPlantGroup(topic, "cereals", "grain");
            this.addPlantGroup(topic, "pulses", "pulses");
            this.addPlantGroup(topic, "berries", "berries");
            // Fruit trees match on either "fruit" or "nuts"; a tree producing both is still added
            // only once to this group.
            this.addPlantGroup(topic, "fruit_trees", new string[] { "fruit", "nuts" });
            this.addPlantGroup(topic, "other", new string[] { "linen", "tannin"});
        }

        private void addPlantGroup(HelpTopic topic, string id, string producedResource)
        {
            this.addPlantGroup(topic, id, new string[] { producedResource });
        }

        /// <summary>
        /// The link-group id is "help_plant_type_" + id, for example "help_plant_type_cereals". It
        /// scans every tree prototype from the TerrainManager and checks both its primary and its
        /// secondary produced resources.
        /// </summary>
        private void addPlantGroup(HelpTopic topic, string id, string[] producedResources)
        {
            HelpLinkGroup linkGroup = new HelpLinkGroup("help_plant_type_" + id);
            topic.addLinkGroup(linkGroup);

            TreePrototypeParameters[] treesParameters = TerrainManager.CurrentInstance.getTreePrototypes();

            for (int j = 0; j < treesParameters.Length; ++j)
            {
                for (int k = 0; k < producedResources.Length; ++k)
                {
                    if (treesParameters[j].GameplayParameters.ProducedResources.Contains(producedResources[k])
                        || treesParameters[j].SecondaryGameplayParameters.ProducedResources.Contains(producedResources[k]))
                    {
                        addPlant(treesParameters[j], linkGroup);
                        // Stops checking the remaining resource ids once this prototype has
                        // matched, so it is not added to this group twice.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one plant page and links it from the given family group. The description is made
        /// of optional lines, and link groups are added for related techs and for all produced
        /// resources.
        /// </summary>
        private void addPlant(TreePrototypeParameters parameters, HelpLinkGroup linkGroup)
        {
            // The lowercased prototype name is both the topic id and the base of the string keys
            // "help_<name>_description" and "tree_<name>".
            string parameterName = Util.camelCaseToLowerCase(parameters.Name);
            string description = StringList.get("help_" + parameterName + "_description");
            // Resistance is a fraction shown as a whole percent: 0.35 becomes "35". The line is
            // left out when resistance is zero or less.
            if (parameters.CultivationParameters.DiseaseResistance > 0.0f)
            {
                description += "\n" + StringList.get("help_plant_disease_resistance",
                    Mathf.RoundToInt(parameters.CultivationParameters.DiseaseResistance * 100.0f).ToString());
            }
            // Only the chance and the name of the first bonus entry are shown: a chance of 0.1
            // becomes "10", followed by that entry's resource name, even when more bonus resources
            // exist.
            if (parameters.GameplayParameters.BonusResources.Length > 0)
            {
                EntityAmounts bonusResources = new EntityAmounts(parameters.GameplayParameters.BonusResources);
                description += "\n" + StringList.get("help_plant_extra_production",
                    Mathf.RoundToInt(parameters.GameplayParameters.BonusResourcesChance * 100.0f).ToString(),
                    bonusResources.getEntry(0).getResourceType().getName());
            }
            // Season names are turned into keys such as "season_" plus the lowercased value. An
            // empty value leaves the harvesting line out.
            if (parameters.GameplayParameters.SeasonalAvailability.Length > 0)
            {
                description += "\n" + StringList.get("help_plant_harvesting_season") + ": "
                    + StringList.get("season_" + Util.camelCaseToLowerCase(parameters.GameplayParameters.SeasonalAvailability));
            }
            if (parameters.CultivationParameters.PlantingSeason.Length > 0)
            {
                description += "\n" + StringList.get("help_plant_planting_season") + ": "
                    + StringList.get("season_" + Util.camelCaseToLowerCase(parameters.CultivationParameters.PlantingSeason));
            }
            // Plant topics use the prototype's own icon and are registered before their link
            // groups are added, in the same way as the entity topics.
            HelpTopic topic = new HelpTopic(parameterName, StringList.get("tree_" + parameterName), description,
                null, parameters.getIcon(), HelpFlags.ExtraSpacing);
            mHelpData.addTopic(topic);
            linkGroup.addLink(topic.getId());

            // Cultivation and collection techs are each optional; the "help_related_techs" group
            // is only created if at least one is set.
            List<TechType> relatedTechs = new List<TechType>();
            if (parameters.CultivationParameters.CultivationTech.Length > 0)
            {
                relatedTechs.Add(EntityTypeManager.CurrentInstance.findById<TechType>(parameters.CultivationParameters.CultivationTech));
            }
            if (parameters.GameplayParameters.CollectionTech.Length > 0)
            {
                relatedTechs.Add(EntityTypeManager.CurrentInstance.findById<TechType>(parameters.GameplayParameters.CollectionTech));
            }
            if (relatedTechs.Count > 0)
            {
                HelpLinkGroup relatedTechsLinkGroup = new HelpLinkGroup("help_related_techs");
                for (int i = 0; i < relatedTechs.Count; ++i)
                {
                    relatedTechsLinkGroup.addLink(relatedTechs[i].getId());
                }
                topic.addLinkGroup(relatedTechsLinkGroup);
            }

            // Primary and secondary outputs are merged into one EntityAmounts, so the resources
            // group lists both sets of outputs.
            EntityAmounts producedResources = new EntityAmounts(parameters.GameplayParameters.ProducedResources);
            string secondaryProducedResources = parameters.SecondaryGameplayParameters.ProducedResources;
            if (secondaryProducedResources.Length > 0)
            {
                producedResources.add(new EntityAmounts(secondaryProducedResources));
            }
            if (producedResources != null && producedResources.getEntryCount() > 0)
            {
                HelpLinkGroup producedResourcesLinkGroup = new HelpLinkGroup("help_related_resources", 1);
                for (int i = 0; i < producedResources.getEntryCount(); ++i)
                {
                    producedResourcesLinkGroup.addLink(producedResources.getEntry(i).getEntityType().getId());
                }
                topic.addLinkGroup(producedResourcesLinkGroup);
            }
        }

        /// <summary>
        /// Creates the catalogue page for one entity kind. It groups the entities into category
        /// pages keyed by each type's help group, makes a topic for every entity, and links the
        /// catalogue either to the sorted categories or, if there is just one category, straight to
        /// its entity links.
        /// </summary>
        private void addEntityTypes<T>(List<EntityType> entityTypes, string name, EntityTypeManager entityTypeManager,
            HelpLinkGroup linkGroup, Texture2D icon) where T : EntityType
        {
            // The catalogue id is the kind name plus "s": "structure" becomes "structures", with
            // its title read from "help_structures_title".
            string typesName = name + "s";
            HelpTopic topic = new HelpTopic(typesName, StringList.get("help_" + typesName + "_title"),
                StringList.get("help_" + typesName + "_description"), null, icon, HelpFlags.ExtraSpacing);
            mHelpData.addTopic(topic);
            linkGroup.addLink(topic.getId());

            List<HelpCategory> helpCategories = new List<HelpCategory>();

            int typeCount = entityTypes.Count;

            for (int i = 0; i < typeCount; ++i)
            {
                EntityType entityType = entityTypes[i];

                // Types flagged NoHelp get no page and do not help create a category.
                if (entityType.hasAnyFlag(EntityFlags.NoHelp))
                {
                    continue;
                }

                // Finds an existing category by id with a linear scan. Each category id is added
                // once, so at most one entry matches.
                string category = entityType.getHelpGroup();
                HelpCategory helpCategory = null;

                for (int j = 0; j < helpCategories.Count; ++j)
                {
                    if (helpCategories[j].getId() == category)
                    {
                        helpCategory = helpCategories[j];
                    }
                }

                // The first entity in a new help group creates that category page, using its own
                // group icon and group order for it.
                if (helpCategory == null)
                {
                    string categoryDescription = StringList.get("help_" + category + "_description");
                    HelpTopic categoryTopic = new HelpTopic(category, StringList.get(category),
                        categoryDescription, null, entityType.getHelpGroupIcon(), HelpFlags.ExtraSpacing);
                    helpCategory = new HelpCategory(categoryTopic, entityType.getHelpGroupOrder());
                    helpCategories.Add(helpCategory);

                    // Add an initial empty link group which will be populated below with links
                    helpCategory.getTopic().addLinkGroup(new HelpLinkGroup(""));

                    mHelpData.addTopic(helpCategory.getTopic());
                }

                // Entity links go into link group 0 of the category, which is the empty-titled
                // group added when the category was created.
                HelpTopic entityTopic = this.createEntityTopic(entityType);
                helpCategory.getTopic().getLinkGroup(0).addLink(entityTopic.getId());
                mHelpData.addTopic(entityTopic);
            }

            // Sorting by HelpCategory order and adding the "help_categories" group, which becomes
            // link group 0 of the new catalogue topic, lists the categories in designed order.
            if (helpCategories.Count > 1)
            {
                helpCategories.Sort();
                topic.addLinkGroup(new HelpLinkGroup("help_categories"));
                for (int i = 0; i < helpCategories.Count; ++i)
                {
                    topic.getLinkGroup(0).addLink(helpCategories[i].getId());
                }
            }
            else
            {
                // With one category the catalogue page reuses that category's own link group, so
                // the catalogue lists the entities directly. The category topic stays registered
                // all the same.
                topic.addLinkGroup(helpCategories[0].getTopic().getLinkGroup(0));
            }
        }

        /// <summary>
        /// Builds the page for one entity type and adds link groups only when they have entries. It
        /// adds tech dependants, animal variants, requirements, upgrade, crafted and crafted-from
        /// items, built items, structure outputs and a morale see-also.
        /// </summary>
        private HelpTopic createEntityTopic(EntityType entityType)
        {
            HelpTopic topic = new HelpTopic(entityType.getId(), entityType.getName(),
                entityType.getHelpDescription(), entityType.getHelpContext(), entityType.getIcon(), HelpFlags.ExtraSpacing);

            TechType techType = entityType as TechType;
            if (techType != null)
            {
                // Collects everything this tech unlocks: dependent entities plus the domestic
                // animals it yields.
                List<EntityType> dependentEntities = new List<EntityType>(EntityTypeManager.CurrentInstance.findDependentEntitites(techType));
                dependentEntities.AddRange(EntityTypeManager.CurrentInstance.findDomesticatedAnimals(techType));
                if (dependentEntities.Count > 0)
                {
                    HelpLinkGroup requiredForLinkGroup = new HelpLinkGroup("required_for");
                    for (int i = 0; i < dependentEntities.Count; ++i)
                    {
                        EntityType dependentEntity = dependentEntities[i];
                        // A recipe has no page of its own, so its output entity ids are linked in
                        // its place; one recipe with two outputs adds two links.
                        Recipe recipe = dependentEntity as Recipe;
                        if (recipe != null)
                        {
                            EntityAmounts outputs = recipe.getOutputs();
                            for (int j = 0; j < outputs.getEntryCount(); ++j)
                            {
                                requiredForLinkGroup.addLink(outputs.getEntry(j).getEntityTypeId());
                            }
                        }
                        else
                        {
                            requiredForLinkGroup.addLink(dependentEntity.getId());
                        }
                    }

                    topic.addLinkGroup(requiredForLinkGroup);
                }
            }

            AnimalType animalType = entityType as AnimalType;
            if (animalType != null)
            {
                // When a wild variant exists, its domestication tech replaces the animal's own
                // one, so a domestic animal links to the tech that tamed its wild form.
                AnimalType wildVariant = EntityTypeManager.CurrentInstance.findWildVariant(animalType);
                TechType domesticationTech = animalType.getDomesticationTech();

                if (wildVariant != null)
                {
                    HelpLinkGroup wildVariantLinkGroup = new HelpLinkGroup("help_wild_variant");
                    wildVariantLinkGroup.addLink(wildVariant.getId());
                    topic.addLinkGroup(wildVariantLinkGroup);
                    // Replaces the animal's own domestication tech with the wild variant's, even
                    // if the wild variant has none set.
                    domesticationTech = wildVariant.getDomesticationTech();
                }

                AnimalType domesticatedVariant = animalType.getDomesticatedVariant();
                if (domesticatedVariant != null)
                {
                    HelpLinkGroup domesticVariantLinkGroup = new HelpLinkGroup("help_domestic_variant");
                    domesticVariantLinkGroup.addLink(domesticatedVariant.getId());
                    topic.addLinkGroup(domesticVariantLinkGroup);
                }

                if (domesticationTech != null)
                {
                    HelpLinkGroup domesticationLinkGroup = new HelpLinkGroup("help_domestication_tech");
                    domesticationLinkGroup.addLink(domesticationTech.getId());
                    topic.addLinkGroup(domesticationLinkGroup);
                }
            }

            // Requirements are read by index up to getRequirementCount and linked by id in that
            // order.
            int requirementCount = entityType.getRequirementCount();

            if (requirementCount > 0)
            {
                HelpLinkGroup requirementsLinkGroup = new HelpLinkGroup("requirements", 1);

                for (int i = 0; i < requirementCount; ++i)
                {
                    requirementsLinkGroup.addLink(entityType.getRequirement(i).getId());
                }

                topic.addLinkGroup(requirementsLinkGroup);
            }

            // Only buildables can have an upgrade; at most one upgrade link is added.
            BuildableType buildableType = entityType as BuildableType;
            if (buildableType != null)
            {
                BuildableType upgrade = buildableType.getUpgrade();

                if (upgrade != null)
                {
                    HelpLinkGroup upgradesLinkGroup = new HelpLinkGroup("help_upgrades", 2);
                    upgradesLinkGroup.addLink(upgrade.getId());
                    topic.addLinkGroup(upgradesLinkGroup);
                }
            }

            // Each lookup result is copied into a new list before use. The group is added only
            // when the list has entries.
            List<EntityType> craftedEntities = new List<EntityType>(TransientSingleton<EntityTypeManager>.CurrentInstance.findCraftedEntites(entityType));
            if (craftedEntities != null && craftedEntities.Count > 0)
            {
                HelpLinkGroup craftedEntitiesLinkGroup = new HelpLinkGroup("help_crafted_entities", 1);

                for (int i = 0; i < craftedEntities.Count; ++i)
                {
                    craftedEntitiesLinkGroup.addLink(craftedEntities[i].getId());
                }

                topic.addLinkGroup(craftedEntitiesLinkGroup);
            }

            List<EntityType> craftedFromEntities = new List<EntityType>(TransientSingleton<EntityTypeManager>.CurrentInstance.findCraftedFromEntites(entityType));
            if (craftedFromEntities != null && craftedFromEntities.Count > 0)
            {
                HelpLinkGroup craftedFromEntitiesLinkGroup = new HelpLinkGroup("help_crafted_from_entities", 1);

                for (int i = 0; i < craftedFromEntities.Count; ++i)
                {
                    craftedFromEntitiesLinkGroup.addLink(craftedFromEntities[i].getId());
                }

                topic.addLinkGroup(craftedFromEntitiesLinkGroup);
            }

            List<EntityType> builtEntities = new List<EntityType>(TransientSingleton<EntityTypeManager>.CurrentInstance.findBuiltEntites(entityType));
            if (builtEntities != null && builtEntities.Count > 0)
            {
                HelpLinkGroup builtEntitiesLinkGroup = new HelpLinkGroup("help_built_entities", 1);

                for (int i = 0; i < builtEntities.Count; ++i)
                {
                    builtEntitiesLinkGroup.addLink(builtEntities[i].getId());
                }

                topic.addLinkGroup(builtEntitiesLinkGroup);
            }

            // Structures list the resources found by the manager and, if set, their own produced
            // resource.
            StructureType structureType = entityType as StructureType;
            if (structureType != null)
            {
                List<EntityType> producedResources = new List<EntityType>(TransientSingleton<EntityTypeManager>.CurrentInstance.findProducedResources(structureType));

                // The structure's own produced resource is appended after the manager's results.
                if (structureType.getProducedResource() != null)
                {
                    producedResources.Add(structureType.getProducedResource().getResourceType());
                }

                if (producedResources != null && producedResources.Count > 0)
                {
                    HelpLinkGroup producedResourcesLinkGroup = new HelpLinkGroup("help_produced_resources", 1);

                    for (int i = 0; i < producedResources.Count; ++i)
                    {
                        producedResourcesLinkGroup.addLink(producedResources[i].getId());
                    }

                    topic.addLinkGroup(producedResourcesLinkGroup);
                }
            }

            // A see-also group is built for every entity but only attached if something was added.
            // Right now that means only structures that restore morale, which link to the "morale"
            // topic.
            HelpLinkGroup seeAlsoLinkGroup = new HelpLinkGroup("see_also");

            if (structureType != null)
            {
                if (structureType.getMoraleRestore() > 0.0f)
                {
                    seeAlsoLinkGroup.addLink("morale");
                }
            }

            if (seeAlsoLinkGroup.getLinkCount() > 0)
            {
                topic.addLinkGroup(seeAlsoLinkGroup);
            }

            return topic;
        }

        /// <summary>
        /// Builds the "controls" page from the current key bindings, with one line per GameAction
        /// value: the localized action name, its highlighted key and the alternate key when there
        /// is one.
        /// </summary>
        private void addControls(HelpLinkGroup linkGroup)
        {
            string message = "";
            message += StringReplacer.replace(StringList.get("help_controls_description"),
                ReplacementFlags.Controls) + "\n\n";

            // Walks the enum by integer from 0 up to the Count member, so every action declared
            // before Count gets a line.
            for (int i = 0; i < (int)GameAction.Count; ++i)
            {
                GameAction action = (GameAction)i;
                Binding binding = Settings.Instance.getBinding(action);
                message += StringList.get("game_action_" + Util.camelCaseToLowerCase(action.ToString()));
                message += ": ";
                message += GameUtil.highlightText(Binding.keyCodeToString(binding.getKeyCode()));
                // An alternate key of KeyCode.None means no alternate binding, and the comma part
                // is left out.
                KeyCode altKeyCode = binding.getAltKeyCode();
                if (altKeyCode != KeyCode.None)
                {
                    message += ", " + GameUtil.highlightText(Binding.keyCodeToString(altKeyCode));
                }

                message += "\n";
            }

            // The text shows the bindings read while init runs. This page uses HelpFlags.None,
            // while the other pages here use ExtraSpacing.
            HelpTopic topic = new HelpTopic("controls",
                StringList.get("help_controls_title"),
                message, null, GlobalResources.getIcon(Icon.Camera), HelpFlags.None);
            linkGroup.addLink("controls");
            mHelpData.addTopic(topic);
        }

        /// <summary>
        /// Lists every loading hint as a numbered line. getStringCount("hint") gives how many keys
        /// "hint_0", "hint_1" and so on are read.
        /// </summary>
        private void addLoadingHints(HelpLinkGroup linkGroup)
        {
            string message = "";
            int hintCount = StringList.getStringCount("hint");

            for (int i = 0; i < hintCount; ++i)
            {
                // Keys start at 0 but numbering starts at 1: "hint_0" is shown as "1) ".
                message += GameUtil.highlightText((i + 1) + ") ")
                    + StringList.get("hint_" + i) + "\n";
            }

            // Replacement runs once over the whole text and without ReplacementFlags.Controls,
            // unlike the descriptions in addTopic.
            message = StringReplacer.replace(message);

            HelpTopic topic = new HelpTopic("loading_hints",
                StringList.get("loading_hints"), message, null,
                GlobalResources.getIcon(Icon.Help), HelpFlags.ExtraSpacing);
            linkGroup.addLink("loading_hints");
            mHelpData.addTopic(topic);
        }

        /// <summary>
        /// Public so other code can add pages. The title and description come from
        /// "help_&lt;id&gt;_title" and "help_&lt;id&gt;_description", and the description goes
        /// through control-aware replacement.
        /// </summary>
        public void addTopic(HelpLinkGroup linkGroup, string id, Texture2D icon, string[] links = null)
        {
            HelpTopic topic = new HelpTopic(id, StringList.get("help_" + id + "_title"),
                StringReplacer.replace(StringList.get("help_" + id + "_description"),
                ReplacementFlags.Controls), null, icon, HelpFlags.ExtraSpacing);
            // A null group leaves the page unlinked from any group; it is still registered and can
            // be found by id.
            if (linkGroup != null)
            {
                linkGroup.addLink(id);
            }

            // Optional see-also links are stored as ids and are not checked against registered
            // topics here.
            if (links != null)
            {
                HelpLinkGroup seeAlsoLinkGroup = new HelpLinkGroup("see_also");
                for (int i = 0; i < links.Length; ++i)
                {
                    seeAlsoLinkGroup.addLink(links[i]);
                }
                topic.addLinkGroup(seeAlsoLinkGroup);
            }

            mHelpData.addTopic(topic);
        }

        /// <summary>
        /// Takes an Icon enum value and looks up its texture before calling the Texture2D overload.
        /// </summary>
        public void addTopic(HelpLinkGroup linkGroup, string id, Icon icon, string[] links = null)
        {
            this.addTopic(linkGroup, id, GlobalResources.getIcon(icon), links);
        }

        /// <summary>
        /// Both lookups read mHelpData, which is null until init has run.
        /// </summary>
        public HelpTopic getMainTopic()
        {
            return mHelpData.getMainTopic();
        }

        public HelpTopic findTopic(string id)
        {
            return mHelpData.findTopic(id);
        }
    }
}

/*
 * Picks a rich-presence string id from the current scenario and passes it to the platform API on
 * every update call. The tutorial, three named freeplay maps, challenge scenarios and community
 * scenarios each map to their own id, and having no scenario maps to the menu id.
 */
using MeldeMex;

namespace DawnOfMan
{
    // Hackings global rich precense string.
    public class RichPresenceManager : Singleton<RichPresenceManager>
    {
        public RichPresenceManager()
        {
        }

        public void update()
        {
            // Fallback for a scenario that matches no branch, such as a freeplay map other than
            // the three named ones, or a category not checked here.
            string id = "presence_default";

            // Using mose current scenario find which message we should display.
            Scenario currentScenario = TransientSingleton<Scenario>.CurrentInstance;
            if (currentScenario != null)
            {
                // Checked before the category, so the tutorial id wins whatever its category.
                if (currentScenario.getId() == "tutorial")
                {
                    id = "presence_tutorial";
                }
                else if (currentScenario.getCategory() == ScenarioCategory.Freeplay)
                {
                    if (currentScenario.getId() == "continental_dawn")
                    {
                        id = "presence_continental_dawn";
                    }
                    else if (currentScenario.getId() == "the_northlands")
                    {
                        id = "presence_the_northlands";
                    }
                    else if (currentScenario.getId() == "ancient_warriors")
                    {
                        id = "presence_ancient_warriors";
                    }
                }
                else if (currentScenario.getCategory() == ScenarioCategory.Challenge)
                {
                    id = "presence_challenge";
                }
                else if (currentScenario.getCategory() == ScenarioCategory.Community)
                {
                    id = "presence_community_game";
                }
            }
            else // No game started, we are in the menu.
            {
                id = "presence_menus";
            }

            GameApi.Instance.setRichPresence(id);
        }
    }
}

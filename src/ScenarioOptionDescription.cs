/*
 * Scenario-specific description panel, used by ScenarioOptionsUI's action rows.
 */
namespace ProjectAutomata
{
    public class ScenarioOptionDescription : WorldOptionDescription
    {
    }
}

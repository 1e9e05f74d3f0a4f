/*
 * Decides whether the local player meets the conditions a world event needs. For dynamic event
 * data, the building, technology and technology-tier checks must all pass. The building check also
 * covers the event data of the positive and negative effects. For any other data, only the
 * building check runs. Each check passes when its condition is not set.
 */
using System.Linq;
using UnityEngine;

public static class WorldEventCatalystsChecker 
{
    public static bool PlayerHaveAllNeededCatalysts(ProjectAutomata.DynamicWorldEventData data)
    {
        return PlayerHaveCatalystBuilding(data)
               && PlayerHaveCatalystTechnologies(data)
               && PlayerHaveCatalystTechTier(data);
    }

    static bool PlayerHaveCatalystTechTier(ProjectAutomata.DynamicWorldEventData data)
    {
        // A tier of 0 or less sets no condition; otherwise any unlocked technology of at least
        // that tier passes.
        if (data.technologyTierCatalyst <= 0) return true;
        var unlocked = ProjectAutomata.Player.localPlayer.techTree.GetUnlocked();
        foreach (var unlockedTechnology in unlocked)
        {
            if (unlockedTechnology.tier >= data.technologyTierCatalyst) return true;
        }

        return false;
    }

    public static bool PlayerHaveAllNeededCatalysts(ProjectAutomata.WorldEventDataBase data)
    {
        return PlayerHaveCatalystBuilding(data);
    }

    static bool PlayerHaveCatalystTechnologies(ProjectAutomata.DynamicWorldEventData data)
    {
        if (data.catalystTechnologies == null || data.catalystTechnologies.Count == 0) return true;
        ProjectAutomata.ITechTreeAgent techTree = ProjectAutomata.Player.localPlayer.techTree;

        foreach (ProjectAutomata.TechTreeUnlock technologyUnlock in data.catalystTechnologies)
        {
            // Technologies unlocked by default are ignored whatever the mode.
            if (technologyUnlock.unlockedByDefault) continue;
            // When all technologies are required, any locked one fails the check; otherwise the
            // first unlocked one passes it.
            if (data.allCatalystTechnologiesRequired)
            {
                if (!techTree.IsUnlocked(technologyUnlock)) return false;
            }
            else if (techTree.IsUnlocked(technologyUnlock))
            {
                return true;
            }
        }

        // Reached when the loop ends without returning: true if all were required, false
        // otherwise, including when every listed technology is unlocked by default.
        return data.allCatalystTechnologiesRequired;
    }

    static bool PlayerHaveCatalystBuilding(ProjectAutomata.DynamicWorldEventData data)
    {
        // Each part, if present, must pass on its own.
        if (!PlayerHaveCatalystBuilding((ProjectAutomata.WorldEventDataBase)data)) return false;
        if (data.positiveEffect != null && !PlayerHaveCatalystBuilding(data.positiveEffect.eventData)) return false;
        if (data.negativeEffect != null && !PlayerHaveCatalystBuilding(data.negativeEffect.eventData)) return false;
        return true;
    }

    static bool PlayerHaveCatalystBuilding(ProjectAutomata.WorldEventDataBase data)
    {
        // Owning any one of the listed buildings is enough.
        if (data == null || data.catalystBuildings.Count == 0) return true;
        foreach (ProjectAutomata.Building building in data.catalystBuildings)
        {
            if (ProjectAutomata.Player.localPlayer.buildings.Contains(building)) return true;
        }

        return false;
    }
}

/*
 * Builds a ProgressSyncedObjectToggle's target list. Each JSON entry names a child object, a
 * working-only flag and a progress value. Conversion looks the child up under the component's game
 * object.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(ProgressSyncedObjectToggle))]
public class CCCProgressSyncedObjectToggleModel : ContentCreationComponentModel<ProgressSyncedObjectToggle>
{
    public class ConfigEntry
    {
        public string target;
        public bool onlyIfWorking = true;
        public float progress;
        /// <summary>
        /// The caller passes the game object whose children are searched.
        /// </summary>
        public new ProjectAutomata.ProgressSyncedObjectToggle.ConfigEntry Get(UnityEngine.GameObject go)
        {
            var x = new ProjectAutomata.ProgressSyncedObjectToggle.ConfigEntry();
            // Stores the found child's gameObject, not the lookup result itself.
            x.target = Utils.FindChildWithName(go, target).gameObject;
            x.onlyIfWorking = onlyIfWorking;
            x.progress =  progress;
            return x;
        }
    }
    public ConfigEntry[] targets;
    protected override void _LoadData(ProgressSyncedObjectToggle component)
    {
        // One runtime entry per JSON entry, in the same order.
        component.targets = targets.Select(t=>t.Get(component.gameObject)).ToArray();
    }
}
}

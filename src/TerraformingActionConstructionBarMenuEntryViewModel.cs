/*
 * A TerraformingAction asset configures one terraforming button, and the view model maps that
 * asset onto the construction bar. The action's type chooses between placing a resource node and
 * switching the terraforming edit mode, and Invoke, the cost and the active check all branch on
 * that same choice.
 */
namespace ProjectAutomata
{
    using UnityEngine;
    using UnityEngine.Events;

    [CreateAssetMenu(
        fileName = "New Terraforming Construction Bar Action",
        menuName = "Rise of Industry/UI/Construction Bar/Terraforming Action")]
    public class TerraformingAction : ScriptableObject
    {
        /// <summary>
        /// Hides the inherited UnityEngine.Object name, so the displayed name is this field and not
        /// the asset's name.
        /// </summary>
        public new string name;
        public string description;
        public Sprite icon;
        public int uiOrder;

        public Type type;
        /// <summary>
        /// Read only when type is ENABLE_RESOURCE_CREATION, while mode is read only for the other
        /// type.
        /// </summary>
        [GameDataObjectProperty(typeof(ResourceNode), null)]
        public ResourceNode node;
        public TerraformingMode mode;

        public bool scenarioEditingOnly;
        
        public enum Type
        {
            ENABLE_RESOURCE_CREATION = 0,
            ENABLE_TERRAFORMING_MODE = 1
        }
    }
    
    public class TerraformingActionConstructionBarMenuEntryViewModel : ConstructionBarMenuEntryViewModel
    {
        public TerraformingActionConstructionBarMenuEntryViewModel(TerraformingAction action)
        {
            this.action = action;
        }
    
        public TerraformingAction action { get; }
            
        public override Sprite image => action.icon;
        public override string name => action.name;
        public override string description => action.description;
        public override string cost => Currency.ToString(GetCost());
        public override bool isActive => IsActive();
        public override bool isLocked => IsLocked();
        
        public override void Invoke()
        {
            // Stops any running edit mode before starting the chosen one.
            EditMode.StopEditModes();

            if (action.type == TerraformingAction.Type.ENABLE_RESOURCE_CREATION)
            {
                BuildResourceNodeBuildMode.instance.PrepareMode(action.node);
                BuildResourceNodeBuildMode.instance.StartMode();
            }
            else
            {
                TerraformingEditMode.instance.mode = action.mode;
                TerraformingEditMode.instance.StartMode();
            }
        }

        private int GetCost()
        {
            // The casts truncate instead of rounding, so a node cost of 49.9 shows as 49.
            // Terraforming shows the per-height-unit price, not a total.
            return action.type == TerraformingAction.Type.ENABLE_RESOURCE_CREATION
                ? (int) action.node.cost
                : (int) TerraformingEditMode.instance.terraformCostPerHeightUnit;
        }

        private bool IsActive()
        {
            return action.type == TerraformingAction.Type.ENABLE_RESOURCE_CREATION
                ? BuildResourceNodeBuildMode.instance.enabled && action.node ==
                  BuildResourceNodeBuildMode.instance.resourceNodePrefab
                : TerraformingEditMode.instance.enabled && action.mode == TerraformingEditMode.instance.mode;
        }

        private bool IsLocked()
        {
            // Resource creation is never locked; the other type is locked outside scenario editing
            // whenever the difficulty disables terraforming.
            return !ScenarioManager.instance.isEditing &&
                   action.type != TerraformingAction.Type.ENABLE_RESOURCE_CREATION &&
                   !GameParametersManager.instance.difficulty.terraforming;
        }
    }
}

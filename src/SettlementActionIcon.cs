/*
 * Puts a product's graphic on a settlement icon and can open the building's panel on its contracts
 * module.
 */
using UI;

namespace ProjectAutomata
{
    [System.Serializable]
    public class SettlementActionIcon : OverlayIcon
    {
        [GameDataObjectProperty(typeof(BuildingPanelModule))]
        public BuildingPanelModule contractsModule;
        
        public Building contextBuilding;

        public void ShowIcon(ProductDefinition product)
        {
            _icon.vectorGraphics = product.svgIcon;
            this.isVisible = true;
        }

        public void ShowPanel()
        {
            // Returns without effect if the building has no OpenContextBasedUIOnClick;
            // alreadyExistingUI is read only after Open has run.
            var context = contextBuilding.GetComponent<OpenContextBasedUIOnClick>();

            if (!context)
                return;
            
             context.Open();

             var panel = context.alreadyExistingUI.GetComponent<BuildingPanelViewModel>();
             panel.SelectModule(contractsModule);
        }

    }
}

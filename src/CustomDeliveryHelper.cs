/*
 * Static helpers that keep a destination's accepted list and a deliverer's manual destination
 * slots in step with a contract product, editing the lists through UpdateLogistics with pooled
 * workspaces.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public static class CustomDeliveryHelper
    {
        public static void ClearOrigins(BuildingLogistics destination, ProductDefinition definition, IActor deliverer)
        {
            // Only buildings that carry a ManualDestinationManager are touched; matching slots are
            // cleared but keep their product.
            foreach (var building in deliverer.buildings)
            {
                var manager = building.GetComponent<ManualDestinationManager>();
                if (!manager)
                    continue;

                for (int i = manager.slots.Count - 1; i >= 0; i--)
                {
                    var slot = manager.slots[i];
                    if (slot.destination != destination || slot.product != definition)
                        continue;

                    slot.Clear(clearProduct: false);
                }
            }
        }

        public static void ClearDestination(BuildingLogistics destination, ProductDefinition contractProduct)
        {
            // Every occurrence of contractProduct is dropped, and the remaining accepted products
            // keep their order.
            List<ProductDefinition> workspace = ListPool<ProductDefinition>.Get();
            foreach (var accepted in destination.accepted)
            {
                if (accepted == contractProduct)
                    continue;

                workspace.Add(accepted);
            }

            destination.UpdateLogistics(workspace, null);

            ListPool<ProductDefinition>.Return(workspace);
        }

        public static bool MakeDestinationAcceptContractProduct(BuildingLogistics destination, ProductDefinition contractProduct, IActor deliverer)
        {
            // Accepts also counts accept controls and canAcceptAndProvideAll, so the product is
            // appended only when none of those admits it; the return value is true only when the
            // list was changed.
            if (!destination.Accepts(deliverer, contractProduct))
            {
                var workspace = ListPool<ProductDefinition>.Get();
                foreach (var accepted in destination.accepted)
                {
                    workspace.Add(accepted);
                }
                workspace.Add(contractProduct);
                destination.UpdateLogistics(workspace, null);
                ListPool<ProductDefinition>.Return(workspace);

                return true;
            }

            return false;
        }
    }
}

/*
 * Shows the product a vehicle carries by attaching a pooled instance of the product's visual
 * prefab under productAnchor. On each storage change it returns the old instance to the pool,
 * requests one for the new product, and raises onVisualizationUpdate with the current instance,
 * which may be null.
 */
using System;
using UnityEngine;

namespace ProjectAutomata;

public class VehicleProductVisualization : VehicleProductVisualizationBase
{
    public Transform productAnchor;
    public GameObject visualizationInstance;

    private ProductDefinition visualizedProduct;

    public event Action<GameObject> onVisualizationUpdate;

    protected override void OnStorageChanged()
    {
        var carryingProduct = this.carryingProduct;
        // If the first carried product is the same definition as before, nothing is rebuilt, so a
        // change in amount alone keeps the instance.
        if (ReferenceEquals(carryingProduct, this.visualizedProduct))
            return;
        if (!Utils.IsNull(visualizationInstance))
        {
            // The old instance is detached and deactivated before it is returned to the shared
            // pool.
            visualizationInstance.transform.parent = null;
            visualizationInstance.SetActive(false);
            PrefabPool.instance.ReturnInstance(visualizationInstance);
            visualizationInstance = null;
        }
        if (carryingProduct != null && !Utils.IsNull(carryingProduct.visualRepresentation))
        {
            visualizationInstance = PrefabPool.instance.RequestInstance(carryingProduct.visualRepresentation);
            visualizationInstance.transform.parent = productAnchor;
            visualizationInstance.transform.localPosition = Vector3.zero;
            visualizationInstance.transform.localRotation = carryingProduct.visualRepresentation.transform.localRotation;
            visualizationInstance.SetActive(true);
        }
        this.visualizedProduct = carryingProduct;
        // The anchor is hidden whenever storage is empty.
        this.productAnchor.gameObject.SetActive(this.isCarryingProduct);
        onVisualizationUpdate?.Invoke(visualizationInstance);
    }
}

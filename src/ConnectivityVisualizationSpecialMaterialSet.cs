/*
 * Holds three materials and picks one: preview wins over hologram, hologram over default, and
 * isReal has no effect.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class ConnectivityVisualizationSpecialMaterialSet : MonoBehaviour
  {
    public Material defaultMaterial;
    public Material hologramMaterial;
    public Material previewMaterial;

    public Material GetMaterial(bool isPreview, bool isReal, bool isHolo) => isPreview ? this.previewMaterial : (isHolo ? this.hologramMaterial : this.defaultMaterial);
  }
}

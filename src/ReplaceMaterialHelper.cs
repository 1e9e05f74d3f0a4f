using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Gives every renderer under an object one material for the time being, keeping each
    /// renderer's own materials until RestoreAll puts them back.
    /// </summary>
    public class ReplaceMaterialHelper
    {
        private readonly Dictionary<Renderer, Material[]> _originals = new Dictionary<Renderer, Material[]>();

        public void ReplaceMaterial(GameObject go, Material material)
        {
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
            {
                Material[] materials = renderer.sharedMaterials;
                if (!_originals.ContainsKey(renderer))
                    _originals.Add(renderer, materials);

                for (int i = 0; i < materials.Length; i++)
                    materials[i] = material;
                renderer.sharedMaterials = materials;
            }
        }

        public void RestoreAll()
        {
            foreach (KeyValuePair<Renderer, Material[]> original in _originals)
            {
                if (original.Key)
                    original.Key.sharedMaterials = original.Value;
            }
            _originals.Clear();
        }
    }
}

/*
 * While enabled, replaces every material slot on every child renderer with one hologram material
 * and stops child particle systems that are alive. OnDisable puts back the stored material arrays
 * and replays the stopped systems. The two methods must stay paired: each OnEnable fills
 * `oldMaterials` and `particleSystems`, and OnDisable empties them for the next cycle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{

    public class Hologram : MonoBehaviour
    {
        public Material hologramMaterial;

        private MeshFilter hologram;
        private Dictionary<Renderer, Material[]> oldMaterials = new Dictionary<Renderer, Material[]>();
        private List<ParticleSystem> particleSystems = new List<ParticleSystem>();
        private List<MeshRenderer> allDisabledRenderers = new List<MeshRenderer>();

        private void Awake()
        {
            if (hologramMaterial == null)
            {
                // With no material set in the inspector, a default is loaded from Resources.
                hologramMaterial = Resources.Load<Material>("Visual/Objects/HologramMaterial");
            }
        }

        private void OnEnable()
        {
            //Get all the children renderers
            Renderer[] r = GetComponentsInChildren<Renderer>();

            //Overwrite the materials that they use
            for (int i = 0; i < r.Length; i++)
            {
                // Dictionary.Add throws if the renderer is already stored. OnDisable clears the
                // dictionary, so only one entry exists per enable.
                oldMaterials.Add(r[i], r[i].materials);
                // Every slot gets the hologram material, so a renderer with several submeshes
                // still shows the hologram on all of them.
                Material[] mats = new Material[r[i].materials.Length];
                for (int m = 0; m < r[i].materials.Length; m++)
                {
                    mats[m] = hologramMaterial;
                }
                r[i].materials = mats;
            }

            ParticleSystem[] particle = GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particle.Length; i++)
            {
                //Stop the particle systems, they are played again on disable
                if (particle[i].IsAlive(false))
                {
                    particle[i].Stop(false);
                    particleSystems.Add(particle[i]);
                }
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < allDisabledRenderers.Count; i++)
            {
                allDisabledRenderers[i].enabled = true;
            }

            allDisabledRenderers.Clear();

            //Destroy the hologram mesh
            if (hologram != null)
            {
                Destroy(hologram);
            }

            hologram = null;

            foreach (KeyValuePair<Renderer, Material[]> r in oldMaterials)
            {
                // Puts back the arrays stored in OnEnable, undoing the material swap.
                r.Key.materials = r.Value;
            }

            oldMaterials.Clear();

            for (int i = 0; i < particleSystems.Count; i++)
            {
                particleSystems[i].Play(false);
            }
            particleSystems.Clear();
        }
    }
}

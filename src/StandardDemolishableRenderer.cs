/*
 * Highlights an object for demolition by swapping the shared material of every child renderer,
 * inactive ones included, to the demolish material, and restores the saved materials when the
 * highlight ends. The backup dictionary links the two calls.
 */
using ProjectAutomata;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class StandardDemolishableRenderer : MonoBehaviour, IDemolishableRenderer
    {
        private Dictionary<Renderer, Material> _materialBackup = new Dictionary<Renderer, Material>();

        public void OnEnableHighlight()
        {
            var demolishMaterial = DemolishBuildMode.instance.demolishMaterial;

            var renderers = ListPool<Renderer>.Get();
            this.gameObject.GetComponentsInChildren(true, renderers);

            foreach (var renderer in renderers)
            {
                // Skipping renderers that already show the demolish material keeps a repeated
                // enable from overwriting the saved original.
                if (ReferenceEquals(renderer.sharedMaterial, demolishMaterial))
                    continue;

                _materialBackup[renderer] = renderer.sharedMaterial;
                renderer.sharedMaterial = demolishMaterial;
            }

            ListPool<Renderer>.Return(renderers);
        }

        public void OnDisableHighlight()
        {
            var renderers = ListPool<Renderer>.Get();
            this.gameObject.GetComponentsInChildren(true, renderers);

            foreach (var renderer in renderers)
            {
                // Renderers added after the highlight began have no backup and keep their current
                // material.
                if (!_materialBackup.TryGetValue(renderer, out var mat))
                    continue;

                renderer.sharedMaterial = mat;
            }
            ListPool<Renderer>.Return(renderers);

            // Clearing lets the next highlight record fresh originals.
            _materialBackup.Clear();
        }

        public void UpdateHighlightRenderer()
        {
        }
    }
}

/*
 * Spawns and manages the model for a resource node. Initialize picks a themed variation,
 * randomizes its rotation and position, and parents an instance under the node. When the world is
 * ready, nodes using static batching register the mesh with the StaticBatching manager and destroy
 * their live instance, while other nodes get a StandardDemolishableRenderer. The stored local
 * transform matrix, combined with the node's transform, places the batched meshes and the meshes
 * drawn for demolish highlighting.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	public class ResourceNodeVisuals : MonoBehaviour, IDemolishableRenderer, ISpecialHighlightedObject, IWorldReadyListener {
		public bool staticlyBatchResource;
		public bool randomizeRotation;
		[Range(0, 0.5f)]
		public float randomizePositionMargin;
		public bool flattenTerrain;
		public bool hideWhenBuiltOnTop;
		
		GameObject _visualizationInstance;
		/// <summary>
		/// Position and rotation of the instance relative to the node with unit scale, kept so the
		/// world matrix can be rebuilt after the instance is destroyed for batching.
		/// </summary>
		Matrix4x4 _visualizationLocalTRS;
		HighlightedObject _highlight;
		private bool isDemolishHighlighted;
		
		public GameObject visualization { get; private set; }

		public bool useStaticBatching => staticlyBatchResource &&
		                                 ManagerBehaviour<GameParametersManager>.instance?.world.enableStaticBatching == true;

		protected VariationCategory visualizationsCategory { get; set; }

		public virtual void Initialize(ResourceNode node, int tileIndex) {
			VisualizationProvider vizProvider = GameOptions.theme.GetVisualizationProvider(node.prefab);
			visualization = vizProvider.GetVariation(tileIndex, visualizationsCategory);
			
			Vector3 newRotation = visualization.transform.localEulerAngles;
			if (randomizeRotation) {
				// Random yaw only, from 0 to 360 degrees; otherwise the variation's own rotation
				// is kept.
				newRotation = new Vector3(0, 360 * Random.value, 0);
			}

			Vector3 offset = Vector3.zero;
			if (randomizePositionMargin > 0) {
				offset += new Vector3(Random.Range(-1 * randomizePositionMargin, randomizePositionMargin),
					0,
					Random.Range(-1 * randomizePositionMargin, randomizePositionMargin));
			}

			_visualizationInstance = Instantiate(visualization);
			_visualizationInstance.transform.parent = transform;
			_visualizationInstance.transform.localPosition = offset;
			_visualizationInstance.transform.eulerAngles = newRotation;
			_visualizationLocalTRS = Matrix4x4.TRS(_visualizationInstance.transform.localPosition, _visualizationInstance.transform.localRotation, Vector3.one);
			
			if (flattenTerrain) {
				World.Visuals.SetFlat(tileIndex, true);
			}

			_highlight = node.GetComponent<HighlightedObject>();
			UpdateHighlight();
			node.OnReserved += OnNodeReserved;
		}

		void UpdateHighlight() {
			Theme theme = GameOptions.theme;
			if (theme && theme.highlightOverrides.overrideHighlightColor) {
				_highlight.highlightColor = theme.highlightOverrides.highlightColorOutline;
			}
		}

		public void Clear() {
			if (useStaticBatching && ManagerBehaviour<StaticBatching>.instance) {
				ManagerBehaviour<StaticBatching>.instance.DeleteObject(gameObject);
			} else {
				Destroy(_visualizationInstance);
			}
		}

		public void BuiltOnTop(Building building) {
			_visualizationInstance.SetActive(!hideWhenBuiltOnTop);
		}
		
		public void DemolishedOnTop(Building building) {
			_visualizationInstance.SetActive(true);
		}

		private void OnNodeReserved(Harvester obj) {
			// Takes the reserving harvester's highlight color; a null harvester or one without
			// HighlightedObject leaves the color unchanged.
			var highlight = obj?.GetComponent<HighlightedObject>();
			if ((bool)highlight) {
				_highlight.highlightColor = highlight.highlightColor;
			}
		}

		public void UpdateNode() {
			if (useStaticBatching && ManagerBehaviour<StaticBatching>.instance) {
				ManagerBehaviour<StaticBatching>.instance.UpdateObject(gameObject, visualization, GetWorldMatrix());
			}
		}

		/// <summary>
		/// The node's world transform times the stored local TRS gives the model's world placement.
		/// </summary>
		Matrix4x4 GetWorldMatrix() => transform.localToWorldMatrix * _visualizationLocalTRS;

		public void OnEnableHighlight() {
			isDemolishHighlighted = true;
		}

		public void OnDisableHighlight() {
			isDemolishHighlighted = false;
		}

		public void UpdateHighlightRenderer() {
			// Draws every mesh of the variation with the demolish overdraw material, only while
			// the demolish highlight is on.
			if (!isDemolishHighlighted) return;
			
			List<MeshFilter> meshFilters = ListPool<MeshFilter>.Get();
			visualization.GetComponentsInChildren(meshFilters);

			foreach (MeshFilter mf in meshFilters)
			{
				// Each mesh filter's transform comes from the prefab, so its prefab-space matrix
				// is applied after the instance's world matrix.
				Matrix4x4 matrix = GetWorldMatrix() * mf.transform.localToWorldMatrix;
				MeshRenderer mr = mf.GetComponent<MeshRenderer>();
				Graphics.DrawMesh(mf.sharedMesh, matrix, DemolishBuildMode.instance.overdrawDemolishMaterial, gameObject.layer);
			}

			ListPool<MeshFilter>.Return(meshFilters);
		}

		public bool useMeshBasedHighlightRendering => useStaticBatching;

		public void GetMeshInfo(List<KeyValuePair<Mesh, Matrix4x4>> data) {
			List<MeshFilter> meshFilters = ListPool<MeshFilter>.Get();
			visualization.GetComponentsInChildren(meshFilters);

			foreach (MeshFilter mf in meshFilters)
			{
				data.Add(new KeyValuePair<Mesh, Matrix4x4>(mf.sharedMesh, GetWorldMatrix() * mf.transform.localToWorldMatrix));
			}

			ListPool<MeshFilter>.Return(meshFilters);
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame) {
			if (useStaticBatching && ManagerBehaviour<StaticBatching>.instance) {
				// The local TRS is recaptured from the instance's current placement just before
				// the instance is handed to the batcher and destroyed.
				_visualizationLocalTRS = Matrix4x4.TRS(_visualizationInstance.transform.localPosition, _visualizationInstance.transform.localRotation, Vector3.one);
				ManagerBehaviour<StaticBatching>.instance.RegisterObject(gameObject, visualization, GetWorldMatrix());
				Destroy(_visualizationInstance);
			}
			else {
				gameObject.AddComponent<StandardDemolishableRenderer>();
			}
		}
	}
}

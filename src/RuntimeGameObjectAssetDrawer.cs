/*
 * Previews a game object as a 3D model. DrawAsset instantiates a copy under a pivot, removes its
 * scripts, centres it on the combined renderer bounds and sets the camera field of view to fit it.
 * OnDrag orbits the pivot with pointer drags, and Hide destroys the copy. Objects that are not
 * game objects are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
    /// <summary>
    /// Used to draw an asset as a 3D object.
    /// </summary>
    public class RuntimeGameObjectAssetDrawer : BaseRuntimeAssetDrawer, IDragHandler {
        public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.GameObject;

        [SerializeField]
        [Tooltip("Speed of which which the game object can be orbited")]
        private float _rotationSpeed = 0.5f;
        [SerializeField]
        [Tooltip("Additional padding space around the game object")]
        private float _fovPadding = 5f;
        [SerializeField]
        private Transform  _parent;
        [SerializeField]
        private Camera _camera;

        private Vector2 _rotation;
        private GameObject _drawnGo;

        public override void DrawAsset(Object obj) {
            if (obj is GameObject) {
                gameObject.SetActive(true);

                _drawnGo = Instantiate(obj as GameObject, _parent);
                _drawnGo.transform.localPosition = Vector3.zero;
                _drawnGo.transform.localRotation = Quaternion.identity;
                _parent.rotation = Quaternion.identity;
                _rotation = Vector2.zero;

                // Every MonoBehaviour on the copy and its children is destroyed, so its scripts do
                // not keep running in the preview.
                foreach (MonoBehaviour monoBehaviour in _drawnGo.GetComponentsInChildren<MonoBehaviour>()) {
                    Destroy(monoBehaviour);
                }

                // Starting from the first renderer's bounds, so the origin is only included when a
                // renderer covers it.
                Bounds bounds = new Bounds();
                bool hasBounds = false;
                foreach(Renderer renderer in _drawnGo.GetComponentsInChildren<Renderer>()) {
                    if (hasBounds) {
                        bounds.Encapsulate(renderer.bounds);
                    } else {
                        bounds = renderer.bounds;
                        hasBounds = true;
                    }
                }

                // Shifting the copy by the negated bounds centre makes drags orbit around the
                // model's middle instead of its origin.
                _drawnGo.transform.localPosition = new Vector3(-bounds.center.x, -bounds.center.y, -bounds.center.z);
                float maxDistance = Vector3.Distance(_drawnGo.transform.position, _camera.transform.position);
                // Uses twice the angle that half the bounds width subtends at the camera distance,
                // plus padding; an x extent of 1 at distance 10 gives 2 × 5.71 ≈ 11.4 degrees, and
                // adding 5 gives about 16.4.
                _camera.fieldOfView =  _fovPadding + 2f * Mathf.Atan2(bounds.extents.x,maxDistance) * Mathf.Rad2Deg;
            }
        }

        public override void Hide() {
            Destroy(_drawnGo);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Rotate the model based on mouse dragging.
        /// </summary>
        public void OnDrag(PointerEventData eventData) {
            // Drag deltas are scaled and accumulated. Horizontal movement turns the model about
            // the up axis and vertical movement tilts it about the right axis. The tilt is
            // composed on the left, so it stays about the fixed right axis whatever the turn.
            _rotation -= eventData.delta * _rotationSpeed;
            _parent.rotation = Quaternion.AngleAxis(-_rotation.y, Vector3.right) * 
                               Quaternion.AngleAxis(_rotation.x, Vector3.up);
        }
    }
}

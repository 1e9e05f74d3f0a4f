/*
 * Spawns a copy of the assigned prefab as a child sitting at this object's origin, on Start or
 * from the context menu.
 */
using UnityEngine;


namespace ProjectAutomata {
    public class NestedPrefab : MonoBehaviour
    {
        public GameObject prefab;
 
        [ContextMenu("Instantiate")]
        public void Start()
        {
            var go = Instantiate(prefab);
            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
        }
    }
}

/*
 * Adds a context-menu command that collects every MissingLogic component under this object,
 * including those on inactive children.
 */
using UnityEngine;
using ProjectAutomata;

namespace Artists
{
    public class FindMissingLogic : MonoBehaviour
    {
        public MissingLogic[] missingLogic;

        [ContextMenu("Find childs")]
        public void FindChilds()
        {
            missingLogic = GetComponentsInChildren<MissingLogic>(true);
        }
    }
}

/*
 * Holds editable UI strings for world generation, loading and edit-mode tooltips and errors, set
 * in the inspector as multi-line text fields. One shared instance is exposed through a lazy static
 * property.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    public class LocalizedTextTable : MonoBehaviour
    {
        /// <summary>
        /// Caches the result of the lookup in instance. Unity's overloaded bool test treats a
        /// destroyed object as missing, so the table is looked up again after it is destroyed.
        /// </summary>
        private static LocalizedTextTable _instance;

        [Header("World Generation and Loading")]
        
        [TextArea]
        public string checkingSavegameIntegrity;

        [TextArea]
        public string creatingTheMap;

        [TextArea]
        public string freeplayModeInit;

        [TextArea]
        public string loadingInterface;

        [TextArea]
        public string makingSureTheMapIsOk;

        [TextArea]
        public string managingTheMap;

        [TextArea]
        public string mapCleanUp;

        [TextArea]
        public string placingObjects;

        [TextArea]
        public string placingResources;

        [TextArea]
        public string preparingWorld;

        [TextArea]
        public string startingUp;

        [Header("Edit Mode Tooltips and Errors")]

        [TextArea]
        public string missingPermit;

        [TextArea]
        public string cannotAfford;

        [TextArea]
        public string placingPath;

        [TextArea]
        public string invalidPlacement;

        [TextArea]
        public string cannotBuildHereError;

        [TextArea]
        public string cannotConnectError;

        [TextArea]
        public string emptyPathError;

        [TextArea]
        public string logisticalPermitRequiredError;

        [TextArea]
        public string cannotTerraform;

        [TextArea]
        public string terraformingBlocked;

        public static LocalizedTextTable instance
        {
            get
            {
                if (!_instance)
                {
                    // FindObjectsOfTypeAll also returns inactive objects and loaded assets, so a
                    // table on a disabled object or on a prefab is found. If there are several,
                    // the first one returned is used.
                    _instance = Resources.FindObjectsOfTypeAll<LocalizedTextTable>().FirstOrDefault();
                    if (!_instance)
                    {
                        // When no table exists, a new component is created that has none of the
                        // inspector-set strings.
                        _instance = new GameObject("LocalizedTextTable").AddComponent<LocalizedTextTable>();
                    }
                }
                return _instance;
            }
        }
    }
}

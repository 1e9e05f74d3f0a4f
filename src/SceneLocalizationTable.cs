/*
 * Localizes every root object of the active scene but skips any GameObject that carries its own
 * LocalizationTable component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
    public class SceneLocalizationTable : HardcodedLocalizationTable
    {
        protected override IEnumerable<GameObject> GetLocalizationTargets()
        {
            return SceneManager.GetActiveScene().GetRootGameObjects();
        }

        protected override bool ShouldLocalizeGameObject(GameObject go)
        {
            return base.ShouldLocalizeGameObject(go) && !go.GetComponent<LocalizationTable>();
        }
    }
}

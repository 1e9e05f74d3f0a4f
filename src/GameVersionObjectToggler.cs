/*
 * On Awake, switches a list of GameObjects on or off depending on whether the build's release type
 * matches the one set on this component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class GameVersionObjectToggler : MonoBehaviour
    {
        public GameVersion.ReleaseType releaseType;
        public bool enableTarget;
        public List<GameObject> targets;

        private void Awake()
        {
            // A match sets every target to `enableTarget`; any other release type sets the
            // opposite. Every target therefore ends up in a definite state whichever build runs.
            var sameVersion = releaseType == GameVersion.Get().releaseType;
            foreach (var target in targets)
            {
                if (sameVersion)
                {
                    target.SetActive(enableTarget);
                }
                else
                {
                    target.SetActive(!enableTarget);
                }
            }
        }
    }
}

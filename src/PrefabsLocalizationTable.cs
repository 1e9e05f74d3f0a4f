/*
 * Localizes a serialized array of prefabs; the base table does the work and only the list of
 * targets is supplied here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class PrefabsLocalizationTable : HardcodedLocalizationTable
    {
        [SerializeField]
        private GameObject[] _prefabs;

        public override void Localize()
        {
            base.Localize();
        }

        protected override IEnumerable<GameObject> GetLocalizationTargets() => _prefabs;
    }
}

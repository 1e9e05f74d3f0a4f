/*
 * Each frame refills objects with game data entries whose exact type is ProductDefinition,
 * excluding subclasses.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class GameDataDebug: MonoBehaviour
    {
        public UnityEngine.Object[] objects;
        void Update()
        {
            objects = GameData.instance.objects.Where(o=>o.GetType()==typeof(ProductDefinition)).ToArray();
        }
    }
}

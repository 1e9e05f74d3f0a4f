/*
 * Asset for one tutorial step: an ordered objective array, a description, and a hide flag the
 * manager uses to skip the step when advancing.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class TutorialStep : ScriptableObject
    {
        public bool hide;
        [TextArea(3, 5)]
        public string description;
        public TutorialObjective[] objectives;
        
        public bool hasObjectives => objectives.Length > 0;

        public TutorialObjective GetObjectiveByGuid(string guid)
        {
            return objectives.FirstOrDefault(objective => objective.guid == guid);
        }
    }
}

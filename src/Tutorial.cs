/*
 * Asset describing one tutorial: its world, free tech unlocks, ordered steps and AI player count,
 * plus the stat that is set when it is finished.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Tutorial", menuName = "Project Automata/Tutorial")]
    public class Tutorial : ScriptableObject
    {
        public int debugStartFromStep;
        public string tutorialName;
        public bool techTreeEnabled;
        
        public WorldData worldData;
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public List<TechTreeUnlock> freeUnlocks;
        
        public TutorialStep[] steps;
        public Stat _tutorialStat;
        public int aiPlayerCount = 1;

        public void Complete()
        {
            // Achievements are switched on only while the stat is set and are left off afterwards,
            // whatever their previous state.
            AchievementManager.instance.achievementsEnabled = true;
            _tutorialStat.SetValue(1, true, true);
            AchievementManager.instance.achievementsEnabled = false;
        }
    }
}

/*
 * Exposes the local player's research efficiency to UI bindings. Six flags report which index from
 * 0 to 5 is current, six report which can be chosen, and SetEfficiency applies a choice only when
 * allowed. Every read goes through Player.localPlayer.techTree.research, so nothing is cached.
 */
using UnityEngine;

namespace ProjectAutomata.UI
{
    public class ResearchEfficiencySliderViewModel : MonoBehaviour
    {
        private TechTreeAgentResearchState PlayerTechTreeAgentResearchState 
        {
            get { return Player.localPlayer.techTree.research; }
        }

        /// <summary>
        /// value1 through value6 correspond to indices 0 through 5.
        /// </summary>
        public bool value1
        {
            get { return PlayerTechTreeAgentResearchState.efficiencyIndex == 0; }
        }

        public bool value2
        {
            get { return PlayerTechTreeAgentResearchState.efficiencyIndex == 1; }
        }
        
        public bool value3
        {
            get { return PlayerTechTreeAgentResearchState.efficiencyIndex == 2; }
        }

        public bool value4
        {
            get { return PlayerTechTreeAgentResearchState.efficiencyIndex == 3; }
        }
        
        public bool value5
        {
            get { return PlayerTechTreeAgentResearchState.efficiencyIndex == 4; }
        }
        
        public bool value6
        {
            get { return PlayerTechTreeAgentResearchState.efficiencyIndex == 5; }
        }
        
        
        /// <summary>
        /// Each flag is true when no unlock gates that index or the player already has the gating
        /// unlock.
        /// </summary>
        public bool value1Unlocked
        {
            get { return PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(0); }
        }

        public bool value2Unlocked
        {
            get { return PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(1); }
        }
        
        public bool value3Unlocked
        {
            get { return PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(2); }
        }
        
        public bool value4Unlocked
        {
            get { return PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(3); }
        }
        
        public bool value5Unlocked
        {
            get { return PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(4); }
        }
        
        public bool value6Unlocked
        {
            get { return PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(5); }
        }

        /// <summary>
        /// Locked levels are ignored, and the efficiency value returned by the state is discarded.
        /// </summary>
        public void SetEfficiency(int efficiencyIndex)
        {
            if (PlayerTechTreeAgentResearchState.CanSetEfficiencyIndex(efficiencyIndex) == false)
                return;
            
            PlayerTechTreeAgentResearchState.SetEfficiency(efficiencyIndex);
        }
    }
}

using UnityEngine;

namespace ProjectAutomata
{
    public struct LocalPlayerResearchStartEvent
    {
        public readonly TechTreeUnlock unlock;
        public readonly bool unlockedFromPoints;

        public LocalPlayerResearchStartEvent(TechTreeUnlock unlock, bool unlockedFromPoints)
        {
            this.unlock = unlock;
            this.unlockedFromPoints = unlockedFromPoints;
        }
    }

    /// <summary>
    /// Pays daily research costs and keeps the total spent on the current research.
    /// </summary>
    [SavegameSpecialSerialized]
    public class ResearchExpensesHandler
    {
        [SavegameSerialized]
        private float _currentResearchCost = 0f;

        public float currentResearchCost
        {
            get
            {
                return this._currentResearchCost;
            }
        }

        public void PayDailyCost(IMoneyAgent agent, TechTreeManagerConfig config, float cost)
        {
            // Zero, near-zero and negative costs are ignored, so nothing is charged or added.
            if (Mathf.Approximately(cost, 0f) || cost < 0f)
            {
                return;
            }

            this._currentResearchCost += cost;

            Vector3 pos = Vector3.zero;
            // Only the local player with a built HQ gets the bill placed at the HQ; otherwise it
            // is shown at the origin.
            if (agent.actor == Player.localPlayer && Player.localPlayer.hqBuilt)
            {
                pos = Player.localPlayer.hq.transform.position;
            }

            // Money goes from the agent to the state's money agent under the research cost
            // category.
            MoneyManager.instance.EasyMoneySend(agent, State.instance.Get<IMoneyAgent>(), cost, config.researchCostsBillCategory, pos);
        }

        /// <summary>
        /// Only resets the running total; no money is moved here.
        /// </summary>
        public void RefundCurrentResearchExpenses(float refundedAmount, IMoneyAgent agent, TechTreeManagerConfig config)
        {
            ResetCurrentResearchCost();
        }

        public void ResetCurrentResearchCost()
        {
            this._currentResearchCost = 0f;
        }
    }
}

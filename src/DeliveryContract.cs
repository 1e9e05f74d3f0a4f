/*
 * A delivery contract: the actor that accepts it must deliver at least the base contract's amount
 * by an end date, and on completion money moves one way or the other. The constructor sets the end
 * date to today plus the duration. It also fixes the price as the market's final price for the
 * product times priceChange. fulfilled and failed are worked out from the current game day on
 * every read, so completed changes at day boundaries without a stored flag. Apply moves the reward
 * or penalty money, and ClearContract tells the issuing settlement's contract manager to drop the
 * contract.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class DeliveryContract : Contract
    {
        /// <summary>
        /// Passes null and zero to the base constructor and leaves every field of this class at its
        /// default.
        /// </summary>
        public DeliveryContract()
            : base(null, 0, null, null)
        {
        }

        public DeliveryContract(IActor issuer, int duration, float priceChange, int amount, ContractsTarget target, ProductDefinition product, ContractResult contractReward, ContractResult contractPenalty, string name)
            : base(issuer, amount, target, product)
        {
            this.duration = duration;
            this.reward = contractReward;
            this.penalty = contractPenalty;

            this.active = false;
            // The end date is absolute: a duration of 10 starting on day D gives D+10, and
            // fulfilled still holds on D+10 itself because it compares with <=.
            this.endDate = ManagerBehaviour<TimeManager>.instance.today.AddDays(duration);
            this.contractName = name;
            this.priceChange = priceChange;

            // Example: a final price of 20 and a priceChange of 1.5 give 30; this class sets price
            // only here or through the setter, so it does not follow later market changes.
            this.price = ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(product) * priceChange;

        }

        [SavegameSerialized]
        private int _duration;

        public int duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }


        [SavegameSerialized]
        public ContractResult _reward;
        [SavegameSerialized]
        public ContractResult _penalty;


        public ContractResult reward
        {
            get
            {
                return _reward;
            }
            set
            {
                _reward = value;
            }
        }
        public ContractResult penalty
        {
            get
            {
                return _penalty;
            }
            set
            {
                _penalty = value;
            }
        }

        [SavegameSerialized]
        private float _priceChange;

        public float priceChange
        {
            get
            {
                return _priceChange;
            }
            set
            {
                _priceChange = value;
            }
        }

        [SavegameSerialized]
        private float _price;
        public float price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
            }
        }
        public int remainingDays
        {
            get
            {
                // direction is +1 while endDate is today or later and -1 after it, and it scales
                // the day count from CountDays so that an overdue contract reports negative days.
                int direction = (this.endDate >= ManagerBehaviour<TimeManager>.instance.today) ? 1 : -1;

                return direction * (this.endDate - ManagerBehaviour<TimeManager>.instance.today).CountDays();
            }
        }

        /// <summary>
        /// fulfilled needs today &lt;= endDate and delivered &gt;= amount, while failed needs today
        /// &gt; endDate and delivered &lt; amount, so they never hold together. If deliveries reach
        /// the amount only after endDate, neither holds and completed stays false.
        /// </summary>
        public override bool completed { get { return this.fulfilled || this.failed; } }
        public bool fulfilled { get { return ManagerBehaviour<TimeManager>.instance.today <= this.endDate && this.delivered >= this.amount; } }
        public bool failed { get { return ManagerBehaviour<TimeManager>.instance.today > this.endDate && this.delivered < this.amount; } }

        [SavegameSerialized]
        private string contractName;

        [SavegameSerialized]
        private GameDate endDate;

        public void Reject()
        {
            // Moving endDate to yesterday makes today > endDate at once, so if fewer than amount
            // have been delivered, failed and completed become true immediately.
            this.endDate = ManagerBehaviour<TimeManager>.instance.today.AddDays(-1);
        }

        public override void RegisterContract(IActor actor)
        {
            if (!this.active)
            {
                // For a contract that is not yet active, duration is recomputed as the days left
                // until endDate, so days spent as an open offer shorten it.
                this.duration = (this.endDate - ManagerBehaviour<TimeManager>.instance.today).CountDays();
            }
            base.RegisterContract(actor);
        }

        public override void Apply()
        {
            // Apply does nothing until the contract is completed.
            if (!this.completed) return;

            // On fulfilment the issuer pays the reward to the accepted actor; on failure the
            // accepted actor pays the penalty to the issuer. receiver is chosen by fulfilled and
            // emitter by failed. Because completed means exactly one of them holds, the two always
            // point at different parties.
            ContractResult result = !this.fulfilled ? this.penalty : this.reward;
            IMoneyAgent receiver = !this.fulfilled ? this.issuer.Get<IMoneyAgent>() : this.acceptedActor.Get<IMoneyAgent>();
            IMoneyAgent emitter = !this.failed ? this.issuer.Get<IMoneyAgent>() : this.acceptedActor.Get<IMoneyAgent>();

            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(emitter, receiver, result.money, ManagerBehaviour<MoneyManager>.instance.contracts, this.target.transform.position);
        }

        public override void ClearContract()
        {
            // The issuer must be a SettlementBase, because its contracts manager is reached
            // through this cast.
            base.ClearContract();
            (this.issuer as SettlementBase).contracts.CompleteContract();
        }

        public override string ToString()
        {
            return this.contractName;
        }
    }
}

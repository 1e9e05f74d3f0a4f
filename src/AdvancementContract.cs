/*
 * Defines a contract issued by a settlement's advancement that the accepting actor can buy out. It
 * counts as completed once it is fully delivered, deprecated or paid out. Paying out sends markup
 * × amount × current market price from the actor to the settlement, then has the advancement
 * refresh its contracts.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class AdvancementContract : Contract
	{
		public AdvancementContract() : base(null, 0, null, null)
		{
		}

		public AdvancementContract(Settlement town, int amount, ContractsTarget target, ProductDefinition product, float payoutMarkup) : base(town, amount, target, product)
		{
			this.payoutMarkup = payoutMarkup;
		}

		public override bool completed
		{
			get
			{
				return base.completed || this.deprecated || this.payedOut;
			}
		}

		public SettlementBase settlement
		{
			get
			{
				return base.issuer as SettlementBase;
			}
		}

		public float payOutSum
		{
			get
			{
				// The sum is recomputed on every read from the live market price, so a check and a
				// later payout can see different values if the price moves.
				return this.payoutMarkup * (float)this.amount * ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(base.product).price;
			}
		}

		public override void Apply()
		{
			this.settlement.advancement.UpdateContracts();
		}

		public void PayOut(IActor actor)
		{
			if (actor.Get<IMoneyAgent>().CanPayWithoutGoingNegative((double)this.payOutSum))
			{
				ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(actor.Get<IMoneyAgent>(), this.settlement.Get<IMoneyAgent>(), (double)this.payOutSum, ManagerBehaviour<MoneyManager>.instance.contracts, null, 0f);
				this.payedOut = true;
				this.settlement.advancement.UpdateContracts();
			}
		}

		public bool CanPayOut(IActor actor)
		{
			return !this.settlement.advancement.canAccept && actor.Get<IMoneyAgent>().CanPayWithoutGoingNegative((double)this.payOutSum);
		}

		public void Deprecate()
		{
			this.deprecated = true;
		}

		[SavegameSerialized]
		private bool deprecated;

		[SavegameSerialized]
		private bool payedOut;

		[SavegameSerialized]
		private float payoutMarkup = 2f;
	}
}

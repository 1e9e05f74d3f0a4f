/*
 * Holds the state every contract shares: issuer, product, amount, target building, and running
 * delivered and reserved counts. RegisterContract activates a contract once for an accepting actor
 * and adds it to the target, and ClearContract removes it. After a save loads,
 * OnSavegameDeserialize re-adds each active, unfinished contract to its target.
 */
namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public abstract class Contract
	{
		public abstract void Apply();

		public Contract(IActor issuer, int amount, ContractsTarget target, ProductDefinition product)
		{
			this.issuer = issuer;
			this.amount = amount;
			this.delivered = 0;
			this.product = product;
			this.target = target;
		}

		public int amount
		{
			get
			{
				return this._amount;
			}
			set
			{
				this._amount = value;
			}
		}

		public int delivered
		{
			get
			{
				return this._delivered;
			}
			set
			{
				this._delivered = value;
			}
		}

		public int reserved
		{
			get
			{
				return this._reserved;
			}
			set
			{
				this._reserved = value;
			}
		}

		public ProductDefinition product
		{
			get
			{
				return this._product;
			}
			set
			{
				this._product = value;
			}
		}

		public IActor issuer
		{
			get
			{
				return this._issuer;
			}
			set
			{
				this._issuer = value;
			}
		}

		public ContractsTarget target
		{
			get
			{
				return this._target;
			}
			set
			{
				this._target = value;
			}
		}

		public bool active
		{
			get
			{
				return this._active;
			}
			set
			{
				this._active = value;
			}
		}

		public IActor acceptedActor
		{
			get
			{
				// Only the actor id is kept, and it is resolved through the actor manager on each
				// read.
				return ManagerBehaviour<ActorManager>.instance.GetActor(this._actorId);
			}
			set
			{
				this._actorId = value.id;
			}
		}

		public virtual bool completed
		{
			get
			{
				// Default completion rule: with an amount of 10, a delivered count of 10 or more
				// is complete.
				return this.delivered >= this.amount;
			}
		}

		protected IProductStorage _storage
		{
			get
			{
				return (this._target != null) ? this._target.storage : null;
			}
		}

		public virtual void RegisterContract(IActor actor)
		{
			if (!this._active)
			{
				this._active = true;
				this._actorId = actor.id;
				this.target.AddContract(this);
			}
		}

		public virtual void ClearContract()
		{
			// Delivery origins for this product and actor are cleared on the target's logistics
			// before the contract leaves the target.
			CustomDeliveryHelper.ClearOrigins(this._target.logistics, this._product, this.acceptedActor);
			this.target.RemoveContract(this);
		}

		public virtual void OnSavegameDeserialize()
		{
			if (this.active && !this.completed)
			{
				this.target.AddContract(this);
			}
		}

		[SavegameSerialized]
		protected int _amount;

		[SavegameSerialized]
		protected int _delivered;

		[SavegameSerialized]
		protected int _reserved;

		[SavegameSerialized]
		protected ProductDefinition _product;

		[SavegameSerialized]
		protected IActor _issuer;

		[SavegameSerialized]
		protected ContractsTarget _target;

		[SavegameSerialized]
		protected bool _active;

		[SavegameSerialized]
		protected int _actorId;
	}
}

namespace ProjectAutomata
{
	/// <inheritdoc/>
	public class StateTradingHandler : ProductSeller, IWorldReadyListener
	{
		/// <summary>
		/// The category of products that the state sells
		/// </summary>
		[GameDataObjectProperty(typeof(DataCategory), "productCategories")]
		public DataCategory rawResourcesCategory;

		/// <summary>
		/// Toggle if the state should be able to buy products when the projects needs it
		/// </summary>
		public bool allowIncomingTrade;

		/// <summary>
		/// Invoked when a player sold a product to this state trading handler
		/// </summary>
		public event ProductTradeDelegate onProductSoldToState;

		/// <summary>
		/// Invoked when a player buys a product from this state trading handler
		/// </summary>
		public event ProductTradeDelegate onProductBoughtFromState;

		/// <inheritdoc />
		public delegate void ProductTradeDelegate(ProductDefinition product, int amount, float price);

		/// <summary>
		/// Called when the player sold a product to the state
		/// </summary>
		/// <param name="definition"></param>
		/// <param name="amount"></param>
		/// <param name="putter"></param>
		public void OnPut(ProductDefinition definition, int amount, IActor putter)
		{
			// Trades from the building's own owner, or with no known actor, cause no payment and
			// fire no event.
			if(putter == null || putter == building.GetOwner())
			{
				return;
			}
			
			var price = GetPurchasePrice(definition, putter) * amount;
			
			// Only the local player is paid here, while the event fires for every other putter.
			if(putter == Player.localPlayer)
			{
				ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(
					State.instance.Get<IMoneyAgent>(),
					Player.localPlayer.Get<IMoneyAgent>(),
					price,
					ManagerBehaviour<MoneyManager>.instance.productTradeCategory,
					Player.localPlayer.hq.transform.position);
			}

			onProductSoldToState?.Invoke(definition, amount, price);
		}

		/// <summary>
		/// Called when the player bought a product from the state
		/// </summary>
		/// <param name="definition"></param>
		/// <param name="amount"></param>
		/// <param name="puller"></param>
		public void OnPull(ProductDefinition definition, int amount, IActor puller)
		{
			onProductBoughtFromState?.Invoke(definition, amount, GetSalePrice(definition, puller));
		}

		/// <inheritdoc />
		public override void InitializeSoldProducts()
		{
			// Every product in the raw resources category is offered with a starting amount of 1
			// before the base setup runs.
			var raw = GameData.instance.GetAssets<ProductDefinition>(rawResourcesCategory);
			foreach (var p in raw)
			{
				initialProducts.entries.Add(Product.Create(p, 1));
			}
			
			// The list comes from the pool and goes back to it here, so it must not be used after
			// this line.
			ListPool<ProductDefinition>.Return(raw);
			
			base.InitializeSoldProducts();
			
			var categoryProducts = ListPool<ProductDefinition>.Get();
			// Passing null seems to leave incoming trade open; otherwise the pooled list, which is
			// empty, is passed as the allowed incoming products.
			logistics.UpdateLogistics(allowIncomingTrade ? null : categoryProducts, logistics.outgoing);
			ListPool<ProductDefinition>.Return(categoryProducts);
		}

		/// <inheritdoc />
		public override float GetSalePrice(ProductDefinition product, IActor actor)
		{
			// The sale price is the base price scaled by the modifier of the buying actor.
			return base.GetSalePrice(product, actor) * actor.modifiers.GetStateSoldProductsPriceModifier();
		}
		
		/// <inheritdoc />
		public override float GetPurchasePrice(ProductDefinition product, IActor actor)
		{
			// The purchase price follows the global market price rather than the base seller's
			// price, scaled by the modifier of the selling actor.
			return ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(product).price * actor.modifiers.GetStateBoughtProductsPriceModifier();
		}

		#region Behaviour

		/// <summary>
		/// Called when the world is ready.
		/// Registers the handler at the state and subscribes to the storage events.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// The storage events are subscribed only once the world is ready, so no trade is
			// handled before that point.
			State.instance.RegisterStateTradingHandler(this);
			storage.onPut += OnPut;
			storage.onPull += OnPull;
		}

		/// <summary>
		/// On destruction of the behaviour, unregister handlers
		/// </summary>
		void OnDestroy()
		{
			// Clearing the events drops all outside subscribers, so nothing keeps being called
			// after the handler is destroyed.
			onProductBoughtFromState = null;
			onProductSoldToState = null;
			storage.onPut -= OnPut;
			storage.onPull -= OnPull;
		}

		#endregion
	}
}

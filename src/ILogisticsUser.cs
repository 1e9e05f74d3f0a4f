/*
 * Logistics participant exposing its names, owner, connection manager and storage, the products it
 * accepts and sends out, and option flags. UpdateLogistics takes new accepted and outgoing lists
 * together, and separate events report accepted, outgoing and overall logistics updates. Its
 * attribute marks it as a savegame entity component.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface ILogisticsUser
	{
		string userName { get; }

		string entityName { get; }

		IConnectionManager connectionManager { get; }

		IActor owner { get; }

		IProductStorage productStorage { get; }

		bool canAcceptAndProvideAll { get; }

		List<ProductDefinition> accepted { get; }

		List<ProductDefinition> outgoing { get; }

		/// <summary>
		/// A LogisticsUserOptions flag set; AUTO_WH is its only non-zero bit, and optionsChanging
		/// passes this user with an options value.
		/// </summary>
		LogisticsUserOptions options { get; set; }

		event Action onAcceptedUpdated;

		event Action onOutgoingUpdated;

		event Action onLogisticsUpdated;

		event Action<ILogisticsUser, LogisticsUserOptions> optionsChanging;

		bool CanAccess(IActor actor);

		/// <summary>
		/// Accepts and Provides are asked per actor and per product, so answers can differ between
		/// actors for the same product.
		/// </summary>
		bool Accepts(IActor actor, ProductDefinition definition);

		bool Provides(IActor actor, ProductDefinition definition);

		void UpdateLogistics(List<ProductDefinition> acceptedProducts, List<ProductDefinition> outgoingProducts);
	}
}

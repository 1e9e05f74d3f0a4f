/*
 * Mirrors a wholesaler's buy requests into a list of product view models, one per request and in
 * the same order. Each Update first returns surplus entries to an object pool. It then reuses
 * existing entries by index, takes new ones from the pool, and overwrites every field from the
 * request and the wholesaler. The comparison created in Awake orders requests by product name
 * using ordinal comparison.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
	public class WholesalerUIViewHelper : BuildingPanelModuleViewModel
	{
		public class ProductViewModel
		{
			public ProductDefinition product;
			public int amount;
			public int stored;
			public float price;
			public float priceModifier;

			public string priceString { get { return Currency.ToString(price); } }
			/// <summary>
			/// P2 formats the modifier as a percentage with two decimals, so 0.15 shows as 15.00%
			/// in a culture-dependent style.
			/// </summary>
			public string priceModifierString { get { return priceModifier.ToString("P2"); } }
			public string storageTooltip { get { return $"{stored} / {amount}"; } }

			/// <summary>
			/// This is the fill fraction, from 0 to 1 while stored does not exceed amount. For
			/// example, 3 of 4 gives 0.75, and an amount of zero gives 0 instead of dividing by
			/// zero.
			/// </summary>
			public float storedPercentage { get { return amount > 0 ? (float) stored / amount : 0f; } }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<ProductViewModel> _products = new List<ProductViewModel>();
		public List<ProductViewModel> products { get { return _products; } }

		private LazyComponentRef<Wholesaler> _wholesale;
		public Wholesaler wholesaler { get { return building ? _wholesale.Get(building) : null; } }

		private ObjectPool<ProductViewModel> _vmPool = new ObjectPool<ProductViewModel>(() => new ProductViewModel());
		private System.Comparison<BuyRequest> _requestComparison;

		private void Awake()
		{
			// Converting the method group into a delegate once means later uses do not each
			// allocate a new delegate.
			_requestComparison = RequestComparison;
		}

		private void Update()
		{
			if(!building || !wholesaler)
				return;

			// Counting down means RemoveAt never shifts an index that has not been visited yet.
			// For example, 5 entries and 3 requests return entries 4 and 3 to the pool.
			for(int i = products.Count - 1; i >= wholesaler.requests.Count; i--)
			{
				_vmPool.Return(products[i]);
				products.RemoveAt(i);
			}

			for(int i = 0; i < wholesaler.requests.Count; i++)
			{
				BuyRequest request = wholesaler.requests[i];
				ProductViewModel productVM;
				if(i < products.Count)
				{
					productVM = products[i];
				}
				else
				{
					// Pooled view models may hold stale data, but every field is overwritten just
					// below.
					productVM = _vmPool.Get();
					products.Add(productVM);
				}

				productVM.product = request.product;
				productVM.amount = request.amount;
				productVM.price = wholesaler.GetProductPrice(request.product);
				productVM.priceModifier = wholesaler.GetMarkup();
				productVM.stored = wholesaler.GetStoredAmount(request.product);
			}
		}

		private int RequestComparison(BuyRequest request, BuyRequest otherRequest)
		{
			// A null product gives a null name, which ordinal string comparison sorts before any
			// non-null name.
			return string.Compare(request.product?.productName, otherRequest.product?.productName, System.StringComparison.Ordinal);
		}
	}
}

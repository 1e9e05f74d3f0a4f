/*
 * Decides per product whether a selection slot is enabled and which tooltip it shows, depending on
 * whether the wholesaler already has a request for that product.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata {

	[LocalizedType]
	public class BuyRequestProductSelectionSlotCustomBehaviour : MonoBehaviour, IProductSelectionSlotCustomBehaviour {

		[Header("DEBUG")]
		public Wholesaler wholesaler;

		[TextArea]
		public string disabledProductTooltip;

		public string GetTooltip(ProductDefinition product) {
			if(wholesaler == false)
				return string.Empty;

			if(wholesaler.HasRequestForProduct(product))
				return disabledProductTooltip;
			return product.productName;
		}

		public bool IsEnabled(ProductDefinition product) {
			// With no wholesaler the negation yields null and ?? turns it into true, so every
			// product is enabled; an existing request gives false.
			return !wholesaler?.HasRequestForProduct(product) ?? true;
		}
	}
}

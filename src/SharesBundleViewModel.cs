/*
 * Presents one share bundle to the UI: company and owner names, the owner's colour, the current
 * price, and whether the local player can buy it. The price comes from the bundle company's agent,
 * looked up once in the constructor, so it follows changes in the company value.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class SharesBundleViewModel
	{
		private CompanySharesAgent _companySharesAgent;

		public CompanyShareBundle bundle { get; }

		public string company => bundle.company.actorName;

		public string owner => bundle.owner.actorName;

		public Color ownerColor => bundle.owner.color;

		public string priceCurrencyString => Currency.ToString((float)_companySharesAgent.GetBundlePrice(bundle));

		public bool canPurchase => !object.ReferenceEquals(bundle.owner, (object)Player.localPlayer);

		public SharesBundleViewModel(CompanyShareBundle bundle)
		{
			this.bundle = bundle;
			_companySharesAgent = this.bundle.company.Get<CompanySharesAgent>();
		}

		public void Purchase()
		{
			// Repeats the canPurchase rule, so the local player never buys a bundle it already
			// holds.
			if (!object.ReferenceEquals(bundle.owner, (object)Player.localPlayer))
			{
				_companySharesAgent.PurchaseBundle(Player.localPlayer, bundle);
			}
		}
	}
}

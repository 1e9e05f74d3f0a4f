/*
 * Builds UI data for one actor's shares: a SharesBundleViewModel for each bundle existing at
 * construction time, plus the company value, formatted as currency on every read.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class CompanySharesViewModel
	{
		private CompanySharesAgent _companySharesAgent;

		public List<SharesBundleViewModel> bundles { get; }

		public string companyValueCurrencyString => Currency.ToString(this._companySharesAgent.GetCompanyValue());

		public CompanySharesViewModel(IActor actor)
		{
			_companySharesAgent = actor.Get<CompanySharesAgent>();
			ReadOnlyList<CompanyShareBundle> bundles = _companySharesAgent.bundles;
			this.bundles = new List<SharesBundleViewModel>();
			foreach (CompanyShareBundle item in bundles)
			{
				this.bundles.Add(new SharesBundleViewModel(item));
			}
		}
	}
}

/*
 * Returns the MoneyAgent that is to pay vehicle dispatch costs for transport requests.
 */
namespace ProjectAutomata
{
	public interface IDefaultTransportRequestPaymentHandlerInfoProvider
	{
		MoneyAgent GetDispatchCostPayer();
	}
}

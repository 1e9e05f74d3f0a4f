/*
 * Push-only warehouse client that predicts a push of its whole stored stock to the current
 * warehouse but sends nothing through automatic requests.
 */
using System.Collections.Generic;

namespace ProjectAutomata;

public class WholesalerWarehouseClient : WarehouseClientBase, IWarehousePushPredictor, IWarehousePullPredictor
{
	public override bool canPush => true;

	public override bool canPull => false;

	public List<PredictedRecurringTransport> GetPredictedPush(List<PredictedRecurringTransport> preAlloc = null)
	{
		// Takes a pooled list if none is given and adds one zero-interval entry per stored
		// product, or none without a warehouse.
		ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);
		foreach (Product item in storage)
		{
			if ((bool)warehouse)
			{
				preAlloc.Add(new PredictedRecurringTransport
				{
					amount = item.amount,
					daysInterval = 0f,
					definition = item.definition,
					warehouse = warehouse
				});
			}
		}
		return preAlloc;
	}

	public List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null)
	{
		ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);
		return preAlloc;
	}

	protected override ReadOnlyList<Product> GetSendingProducts()
	{
		// Returns no list, so MakeTransportRequests enqueues nothing.
		return default(ReadOnlyList<Product>);
	}
}

/*
 * Predicts recurring pulls from warehouses as product, amount, interval in days and warehouse,
 * optionally into a caller-supplied list.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IWarehousePullPredictor
	{
		List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null);
	}
}

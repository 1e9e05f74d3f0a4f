/*
 * Predicts recurring pushes to warehouses in the same shape, optionally into a caller-supplied
 * list.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IWarehousePushPredictor
	{
		List<PredictedRecurringTransport> GetPredictedPush(List<PredictedRecurringTransport> preAlloc = null);
	}
}

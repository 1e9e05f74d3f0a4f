/*
 * Aircraft version of the generic transport job: each leg runs an aircraft move task, which is
 * given the job's two endpoint buildings before it starts.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class AirTransportJob : TransportJob<AirTransportJob>
	{
		protected override MovePathTask CreateMoveTask()
		{
			return new AircraftMovePathTask();
		}

		protected override void SetupOriginToDestinationTask(MovePathTask task)
		{
			// The base setup runs first. The cast relies on the task having come from
			// CreateMoveTask, which creates AircraftMovePathTask.
			base.SetupOriginToDestinationTask(task);
			((AircraftMovePathTask)task).SetupMoverInfo(_destination.building, _origin.building, suppressTakeoffPrepare: false);
		}

		protected override void SetupDestinationToOriginTask(MovePathTask task)
		{
			base.SetupDestinationToOriginTask(task);
			((AircraftMovePathTask)task).SetupMoverInfo(_origin.building, _destination.building, suppressTakeoffPrepare: false);
		}
	}
}

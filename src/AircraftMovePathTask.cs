/*
 * Move task for aircraft that stores two buildings and a takeoff flag from SetupMoverInfo, then
 * hands them to the vehicle's aircraft mover when the task starts.
 */
namespace ProjectAutomata
{
	public class AircraftMovePathTask : MovePathTask
	{
		private Building _origin;
		private Building _target;
		private bool _suppressTakeoffPrepare;

		public void SetupMoverInfo(Building origin, Building target, bool suppressTakeoffPrepare)
		{
			_origin = origin;
			_target = target;
			_suppressTakeoffPrepare = suppressTakeoffPrepare;
		}

		protected override void StartTask()
		{
			((AircraftMover)vehicle.mover).SetPathInformation(_origin, _target, _suppressTakeoffPrepare);
			// The path information is set before the base start runs, so the mover already has it.
			base.StartTask();
		}
	}
}

/*
 * Task that, on start, writes the given origin and destination objects into the running job's
 * tooltip data, replacing the endpoints it showed.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class ChangeTooltipDataTask : Task
	{
		public GameObject origin;
		public GameObject destination;

		public ChangeTooltipDataTask(GameObject origin, GameObject destination)
		{
			this.destination = destination;
			this.origin = origin;
		}

		protected override void StartTask()
		{
			job.tooltipData.origin = origin;
			job.tooltipData.destination = destination;
		}
	}
}

using System;

namespace ProjectAutomata
{
	/// <summary>
	/// Counts down the time passed to Tick and reports true when the wait is over, then waits a
	/// new random time between intervalMin and intervalMax. The first Tick reports true.
	/// </summary>
	[Serializable]
	public struct RandomAwait
	{
		public float intervalMin;
		public float intervalMax;

		private float _remaining;

		public bool Tick(float deltaTime)
		{
			_remaining -= deltaTime;
			if (_remaining > 0f)
				return false;
			_remaining = UnityEngine.Random.Range(intervalMin, intervalMax);
			return true;
		}
	}
}

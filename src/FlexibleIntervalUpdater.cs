/*
 * Spreads one pass of an action over a shared list across the given interval in seconds. Each
 * UpdateElements call handles the elements whose share of the interval has elapsed since the last
 * call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class FlexibleIntervalUpdater<T>
	{
		private float _currentUpdateStart;

		private int _startIndex;

		private List<T> _updatables;

		private Action<T> _updateAction;

		private float _updateInterval;

		public FlexibleIntervalUpdater(float updateInterval, List<T> toUpdate, Action<T> updateAction)
		{
			_updatables = toUpdate;
			_updateAction = updateAction;
			_currentUpdateStart = 0f;
			_startIndex = 0;
			_updateInterval = updateInterval;
		}

		public bool UpdateElements()
		{
			// For example, with a 2 s interval and 10 elements, 0.9 s in gives progress 0.45 and
			// endIndex 4, so indices from _startIndex up to 3 run.
			float progress = (Time.time - _currentUpdateStart) / _updateInterval;
			int endIndex = Mathf.Clamp(Mathf.FloorToInt(progress * (float)_updatables.Count), 0, _updatables.Count);
			for (int i = _startIndex; i < endIndex; i++)
			{
				_updateAction(_updatables[i]);
			}
			if (progress > 1f)
			{
				// Overshoot carries into the next pass, capped at one interval. Progress 1.3 with
				// a 2 s interval back-dates the start by 0.6 s. The false return marks a completed
				// pass.
				_currentUpdateStart = Time.time - Mathf.Min(1f, progress - 1f) * _updateInterval;
				_startIndex = 0;
				return false;
			}
			_startIndex = endIndex;
			return true;
		}
	}
}

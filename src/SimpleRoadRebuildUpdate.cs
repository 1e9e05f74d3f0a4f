/*
 * Keeps only the time of the latest tile change and ignores which tiles changed. A path needs
 * rebuilding once the delay has passed since that change and the path was computed before it.
 */
namespace ProjectAutomata
{
	public class SimpleRoadRebuildUpdate : IRoadRebuildUpdateStrategy
	{
		private float _tileUpdateDelay;
		private float _lastTileUpdate;

		public SimpleRoadRebuildUpdate(float tileUpdateDelay)
		{
			_tileUpdateDelay = tileUpdateDelay;
		}

		public bool NeedsRebuild(CachedPath path)
		{
			return _lastTileUpdate + _tileUpdateDelay < UnityEngine.Time.unscaledTime && path.pathUpdateTime < _lastTileUpdate;
		}

		public void RegisterChange(float time, System.Collections.Generic.List<int> tiles)
		{
			_lastTileUpdate = time;
		}

		public void Update()
		{
		}
	}
}

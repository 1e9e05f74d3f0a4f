/*
 * Records tile changes with a time, decides whether a cached path needs rebuilding, and has an
 * Update step.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IRoadRebuildUpdateStrategy
	{
		void RegisterChange(float time, List<int> tiles);

		bool NeedsRebuild(CachedPath path);

		void Update();
	}
}

/*
 * Player actor with demolish authorization, a settable headquarters building, a built flag, and an
 * onHqBuilt event that carries the Headquarters.
 */
using System;

namespace ProjectAutomata
{
	[SavegameEntityObject]
	public interface IPlayer : IActor, IDemolishAuthorization
	{
		Building hq { get; set; }

		bool hqBuilt { get; }

		event Action<Headquarters> onHqBuilt;
	}
}

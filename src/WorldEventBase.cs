/*
 * Holds the state shared by all world events: the data asset, the duration, the region and the
 * owning actor, which Initialize sets together. GetData returns the data as the requested subtype,
 * or null if the data is of another type. Subclasses decide when an event has ended.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class WorldEventBase
	{
		public IActor actor;

		protected WorldEventDataBase _data;
		protected int _duration;
		protected Region _region;

		public WorldEventDataBase data => _data;
		public int duration => _duration;
		public Region region => _region;

		public virtual void Initialize(WorldEventDataBase data, int duration, Region region, IActor actor)
		{
			_data = data;
			_region = region;
			_duration = duration;
			this.actor = actor;
		}

		public TData GetData<TData>() where TData : WorldEventDataBase
		{
			return _data as TData;
		}

		public abstract bool IsEventEnded();
	}
}

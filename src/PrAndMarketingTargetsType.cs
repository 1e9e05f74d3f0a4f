/*
 * Target types are assets that turn a settlement and a seed into a target object and give that
 * object a name. PrAndMarketingEventTarget is the saved per-event record of id, type and seed. It
 * resolves its object on first use and keeps it for the session.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameGameDataObject(gameDataType = "prAndMarketingEventTargets")]
	public abstract class PrAndMarketingEventTargetType : ScriptableObject
	{
		public abstract object GetTargetObject(SettlementBase settlement, int seed);
		
		public abstract string GetTargetObjectName(object targetObject);
	}

	[SavegameSpecialSerialized]
	public class PrAndMarketingEventTarget
	{
		[SavegameSerialized]
		private string _id;
		[SavegameSerialized]
		private PrAndMarketingEventTargetType _type;
		[SavegameSerialized]
		private int _seed;
		/// <summary>
		/// Not saved. After a load it is resolved again from the saved seed and the settlement
		/// passed on first use.
		/// </summary>
		private object _targetObject;

		public string id => this._id;

		public PrAndMarketingEventTarget()
		{
		}

		public PrAndMarketingEventTarget(string id, PrAndMarketingEventTargetType type, int seed)
		{
			this._id = id;
			this._type = type;
			this._seed = seed;
		}

		public object GetTargetObject(SettlementBase settlement)
		{
			// A null result from the type is not cached, so the type is asked again on every later
			// call.
			if (object.ReferenceEquals(this._targetObject, null))
			{
				this._targetObject = this._type.GetTargetObject(settlement, this._seed);
			}
			return this._targetObject;
		}

		public string GetTargetObjectName(SettlementBase settlement)
		{
			return this._type.GetTargetObjectName(this.GetTargetObject(settlement));
		}
	}
}

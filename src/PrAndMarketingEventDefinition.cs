/*
 * Designer asset for an event type: its template text, duration range, optional starting-bid
 * provider, and the target and effect slots that PrAndMarketingEvent.Randomize turns into concrete
 * targets and effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Event")]
	[SavegameGameDataObject(gameDataType = "prAndMarketingEventDefinitions")]
	public class PrAndMarketingEventDefinition : ScriptableObject
	{
		[TextArea]
		public string eventDescription;
		public RangedInt duration;
		[GameDataObjectProperty(typeof(PrAndMarketingAuctionExtraInfo))]
		public PrAndMarketingAuctionExtraInfo auctionExtraInfo;
		public List<PrAndMarketingEventTargetDefinition> targets;
		public List<PrAndMarketingEventEffectDefinition> effects;

		/// <summary>
		/// With no extra-info asset it returns false and a bid of 0, so the caller falls back to
		/// the auction's own starting bid.
		/// </summary>
		public bool TryGetStartingBidOverride(SettlementBase settlement, out float startingBid)
		{
			startingBid = 0f;
			if (auctionExtraInfo != null)
			{
				startingBid = this.auctionExtraInfo.GetStartingBid(settlement, this);
			}
			return auctionExtraInfo != null;
		}

		/// <summary>
		/// Valid only if every effect type validates. An empty effect list is valid, and targets
		/// are not checked.
		/// </summary>
		public bool Validate()
		{
			foreach (PrAndMarketingEventEffectDefinition prAndMarketingEventEffectDefinition in this.effects)
			{
				if (!prAndMarketingEventEffectDefinition.Validate())
				{
					return false;
				}
			}
			return true;
		}

		[Serializable]
		public class PrAndMarketingEventTargetDefinition
		{
			/// <summary>
			/// Referenced by effects' target field and usable as a {id} placeholder in the
			/// description.
			/// </summary>
			public string id;
			[GameDataObjectProperty(typeof(PrAndMarketingEventTargetType))]
			public PrAndMarketingEventTargetType type;
		}

		[Serializable]
		public class PrAndMarketingEventEffectDefinition
		{
			public string id;
			/// <summary>
			/// Id of a target in this definition, matched ignoring case. Empty means the effect
			/// gets a null target.
			/// </summary>
			public string target;
			/// <summary>
			/// Given in percent and scaled by 0.01 when rolled.
			/// </summary>
			public RangedInt modifier;
			[GameDataObjectProperty(typeof(PrAndMarketingEventEffectType))]
			public PrAndMarketingEventEffectType type;

			public bool Validate()
			{
				return this.type.Validate();
			}
		}
	}
}

/*
 * Base for auction info panels, each set up from an Auction.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class AuctionInfoUI : MonoBehaviour
	{
		public abstract void Initialize(Auction auction);
	}
}

/*
 * Asset describing one kind of auction: its bid controller, reward generator and optional info UI,
 * plus a default title, starting bid and duration. The GenerateAuction overloads build an Auction
 * tied to this definition and its controller. Callers may override the duration and the starting
 * bid. StartAuction must still be called on the result to set its start date.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{

	[CreateAssetMenu(menuName = "Rise of Industry/Auctions/AuctionDefinition")]
	[SavegameGameDataObject(gameDataType = "auctionDefinitions")]
	public class AuctionDefinition : ScriptableObject
	{
		[GameDataObjectProperty(typeof(BidController))]
		public BidController bidController;

		[GameDataObjectProperty(typeof(AuctionRewardGenerator))]
		public AuctionRewardGenerator rewardGenerator;

		[GameDataObjectProperty(typeof(AuctionInfoUI))]
		[FormerlySerializedAs("cusctomAuctionInfo")]
		public AuctionInfoUI customAuctionInfo;

		public string title;
		public float startingBid;
		public int duration;

		public virtual bool showAuctioneer => true;

		public T GetRewardGenerator<T>() where T : AuctionRewardGenerator
		{
			// Returns null when the generator is not a T.
			return rewardGenerator as T;
		}

		public Auction GenerateAuction(IActor auctioner, IAuctionReward reward)
		{
			return new Auction(this, duration, startingBid, bidController, reward, auctioner);
		}

		public Auction GenerateAuction(int auctionDuration, IActor auctioner, IAuctionReward reward)
		{
			return new Auction(this, auctionDuration, startingBid, bidController, reward, auctioner);
		}

		public Auction GenerateAuction(int auctionDuration, int auctionStartingBid, IActor auctioner, IAuctionReward reward)
		{
			return new Auction(this, auctionDuration, auctionStartingBid, bidController, reward, auctioner);
		}
	}
}

/*
 * Reuses the money bid controller unchanged, under its own PR and marketing asset menu entry.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Auction Bid Controller")]
	public class PrAndMarketingBidController : MoneyBidController
	{
	}
}

/*
 * Data category asset that groups help entries, saved as helpCategories game data.
 */
using UnityEngine;

namespace ProjectAutomata {
	[SavegameGameDataObject( gameDataType = "helpCategories" )]
	[CreateAssetMenu( menuName = "Rise of Industry/Category/Help Category" )]
	public class HelpCategory : DataCategory {
	}
}

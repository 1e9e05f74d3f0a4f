/*
 * Clip set asset for build-mode sounds, exposing its four demolish AudioEvents under the SOUNDKEY
 * constants that SoundManager's string lookups use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(fileName = "BuildModeClipSet.asset", menuName = "Audio/Audio Clip Set - BuildMode", order = 1)]
	public class SoundManagerClipSetBuildMode : SoundManagerClipSet {
		/// <summary>
		/// 	The Keyword to speicify the song that plays when the user demolishes a road
		/// </summary>
		public const string SOUNDKEY_DEMOLISH_ROAD = "DemolishRoad";
		public const string SOUNDKEY_DEMOLISH_RAIL = "DemolishRail";
		public const string SOUNDKEY_DEMOLISH_TREE = "DemolishTree";
		public const string SOUNDKEY_DEMOLISH_BUILDING = "DemolishBuilding";

		public AudioEvent demolishRoad;
		public AudioEvent demolishRail;
		public AudioEvent demolishTree;
		public AudioEvent demolishBuilding;

		/// <summary>
		/// Builds the map on the first call and returns that same instance afterwards, so later
		/// field changes are not reflected; an unassigned field is stored as a null value.
		/// </summary>
		public override Dictionary<string, AudioEvent> GetClips() {
			if (clips == null) {
				clips = new Dictionary<string, AudioEvent>();
				
				clips.Add(SOUNDKEY_DEMOLISH_ROAD, demolishRoad);
				clips.Add(SOUNDKEY_DEMOLISH_RAIL, demolishRail);
				clips.Add(SOUNDKEY_DEMOLISH_TREE, demolishTree);
				clips.Add(SOUNDKEY_DEMOLISH_BUILDING, demolishBuilding);
			}

			return clips;
		}
	}
}

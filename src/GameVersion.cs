/*
 * A ScriptableObject that holds the build's version data: channel, release type,
 * major/minor/revision, build stamp and savegame version. It formats this data into a display
 * string. Get lazily loads one shared instance from Resources under "Version" and caches it.
 * ToString adds an indicator when the mod loader reports enabled mods.
 */
using System;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{

    public class GameVersion : ScriptableObject
    {
        private const string DEFAULT_ASSET_NAME = "Version";

		public BuildType buildType;
		public ReleaseType releaseType;

		public int major;
		public int minor;
		public int revision;

		public string versionAppendedText;

		[HideInInspector]
		public string build;

		/// <summary>
		/// Joins the build stamp and the appended text with no separator.
		/// </summary>
		public string buildWithAppendedText { get { return string.Format("{0}{1}", build, versionAppendedText); } }

		public int savegameVersion;
        public bool bugreporterEnabled;

        [SerializeField]
        private bool _demo;
        /// <summary>
        /// Always returns false whatever `_demo` holds, so ToString never adds the "DEMO - "
        /// prefix.
        /// </summary>
        public bool demo
        {
            get { return false; }
        }

        public string modIndicatorText = "*";

		public enum BuildType
		{
			VANILLA,
			GOG,
			STEAM
		}

        public enum ReleaseType
        {
            PRIVATE,
            PUBLIC,
            PRESS,
            EXPERIMENTAL
        }

		public int GetSavegameVersion()
		{
			return savegameVersion;
		}

		public void UpdateBuildNumber()
		{
			var now = DateTime.Now;
			// The stamp is the day and then the month, each padded to two digits, with no year.
			// Rebuilding in the same day gives the same stamp.
			build = string.Format("{0:00}{1:00}", now.Day, now.Month);
		}

		private static GameVersion _defaultAsset;

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (demo)
			{
				sb.Append("DEMO - ");
			}
			// VANILLA maps to an empty string, so no channel prefix is written for it.
			string buildChannel = GetBuildTypeString();
			if (!String.IsNullOrEmpty(buildChannel))
			{
				sb.Append(buildChannel).Append(" - ");
			}

            // Example: STEAM, PUBLIC, 1.2.3 with mods enabled gives "Steam - Public - 1.2.3 : "
            // followed by build, versionAppendedText and "*".
            sb.AppendFormat("{0} - {1}.{2}.{3} : {4}{5}{6}",
                GetReleaseTypeString(releaseType),
                major,
                minor,
                revision,
                build,
                versionAppendedText,
                ModLoader.instance?.hasEnabledMods == true ? modIndicatorText : string.Empty);

            return sb.ToString();
		}

		private string GetBuildTypeString()
		{
			switch (buildType)
			{
				case BuildType.GOG:
					return "GOG";
                case BuildType.STEAM:
                    return "Steam";
            }

            return string.Empty;
		}

        public static string GetReleaseTypeString(ReleaseType releaseType)
        {
            switch (releaseType)
            {
                case ReleaseType.PRIVATE:
                    return "Internal";
                case ReleaseType.PUBLIC:
                    return "Public";
                case ReleaseType.PRESS:
                    return "Press";
                case ReleaseType.EXPERIMENTAL:
                    return "Experimental";
            }

            // Reached only for a value outside the declared ReleaseType members.
            return string.Empty;
        }

        public static GameVersion Get()
		{
			// Uses Unity's object truthiness, so a destroyed asset is loaded again. If no
			// "Version" asset exists in Resources, this returns null.
			if (!_defaultAsset)
			{
				_defaultAsset = Resources.Load<GameVersion>(DEFAULT_ASSET_NAME);
			}
			return _defaultAsset;
		}
    }

}

/*
 * Downloads a version string from _url on Awake and sets the static gameIsUpToDate flag by
 * comparing it with the local build. LoadVersion sets isDone on success and failure alike; on
 * failure gameIsUpToDate keeps its previous value, which starts as true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectAutomata {
	[System.Serializable]
	public class VersionInfo {
		public string versionStable;
		public string versionExperimental;
	}


	public class VersionRetriever : MonoBehaviour {

		[SerializeField] string _url;

		public bool isDone {
			get;
			private set;
		}
		public bool isSuccess {
			get;
			private set;
		}
		readonly VersionInfo _info = new VersionInfo();

		public string devboxVersionStable {
			get { return _info.versionStable; }
		}

		public string devboxVersionExperimental {
			get { return _info.versionExperimental; }
		}

		public static bool gameIsUpToDate = true;

		private void Awake() {
			StartCoroutine(LoadVersion());
		}

		public IEnumerator LoadVersion() {
			using(var dataLoader = new WWW(_url)) {
				yield return dataLoader;
				isSuccess = string.IsNullOrEmpty(dataLoader.error);
				isDone = true;
				if(isSuccess == false) {
					Debug.LogError("Could not load update version. Skipping...");
					yield break;
				}
				// Both versions first get the raw text, so a plain-text file supplies one version
				// for both; for a .json URL, FromJsonOverwrite then replaces only the fields
				// present in the JSON.
				_info.versionStable = dataLoader.text;
				_info.versionExperimental = dataLoader.text;
				if(_url.EndsWith(".json")) {
					JsonUtility.FromJsonOverwrite(dataLoader.text, _info);
				}

				CheckAndSetUpToDateFlag();
			}
		}

		private void CheckAndSetUpToDateFlag() {
			string localVersion = GameVersion.Get().build;
			bool isExperimental = GameVersion.Get().releaseType == GameVersion.ReleaseType.EXPERIMENTAL;
			string devboxVersion = isExperimental ? devboxVersionExperimental : devboxVersionStable;
			// Exact string comparison: an experimental local build "1.2" counts as up to date only
			// if versionExperimental is exactly "1.2".
			gameIsUpToDate = devboxVersion == localVersion;
			Debug.LogFormat(
				"Game up to date check: {0} (devbox version: {1}, local version: {2}, experimental build: {3})",
				gameIsUpToDate,
				 devboxVersion,
				localVersion,
				isExperimental);
		}
	}

}

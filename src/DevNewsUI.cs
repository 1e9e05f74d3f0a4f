/*
 * Exposes title, body and link text for a news panel, with hasLink true when urlText is not empty.
 * Start looks up a VersionRetriever on the same GameObject and, if there is one, waits for a fresh
 * run of its LoadVersion, which requests the URL again, before logging an error.
 */
using System.Collections;
using UnityEngine;
using Newtonsoft.Json;

namespace ProjectAutomata {

	public class DevNewsUI : MonoBehaviour {

		public string titleText {
			get;
			private set;
		}

		public string bodyText {
			get;
			private set;
		}

		public string urlText {
			get;
			private set;
		}

		public bool hasLink {
			get { return !string.IsNullOrEmpty(urlText); }
		}

		VersionRetriever _versionRetriever;

		private IEnumerator Start() {
			_versionRetriever = GetComponent(typeof(VersionRetriever)) as VersionRetriever;
			if(!_versionRetriever)
				yield break;
			yield return _versionRetriever.LoadVersion();
			Debug.LogError("Not implemented");
		}

		private void SetText() {
			titleText = "Not implemented";
			bodyText = "Not implemented";
			urlText = "Not implemented";
		}
	}
}

/*
 * Base class for drawing animated lines from a building to logistic users. Show and Hide switch
 * display on and off. While displayed, Update scrolls the line material each frame. On each
 * interval tick, or right after Show, it reloads the connected users, resizes the pool of line
 * instances and shows or hides each line and highlight by the subclass's IsConnected check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class LogisticVisualizer : BuildingBehaviour, IBuildingCreatedCallbackReceiver
	{
		public RandomAwait interval;
		public float lineAnimationSpeed;

		protected abstract IEnumerable<LogisticNetworkUser> connectedUsers { get; }

		protected abstract bool IsConnected(LogisticNetworkUser user);


		/// <summary>
		/// _lines and _users are kept index-aligned by UpdateLines, so line i belongs to user i.
		/// </summary>
		private List<LogisticEndpointConnectionLine> _lines = new List<LogisticEndpointConnectionLine>();
		private List<LogisticNetworkUser> _users = new List<LogisticNetworkUser>();
		private LogisticEndpointConnectionLine _linePrefab;
		private Material _lineMaterial;

		private Vector2 _lineAnimationSpeed;

		private bool _isDisplayed;
		private bool _forceDisplay;

        /// <summary>
        /// Must run before Show or Update, since the line prefab and its material are loaded here.
        /// </summary>
        public virtual void OnCreated(Building building) {
            _linePrefab = GameData.instance.GetAsset<LogisticEndpointConnectionLine>("LogisticConnection");
			_lineMaterial = _linePrefab.lineRenderer.sharedMaterial;
			_lineAnimationSpeed = new Vector2 (lineAnimationSpeed, 0f);
        }

		public void Show() {
			_isDisplayed = true;
			_users.AddRange (this.connectedUsers);

			UpdateLines ();

			_forceDisplay = true;
		}

		public void Hide() {
			_isDisplayed = false;

			// Highlights turned on by Update are cleared before the user list is emptied.
			foreach (var user in _users) {
				user.outline?.ToggleHighlight(false, false);
			}
			_users.Clear ();

			UpdateLines ();
		}

		protected virtual void Update () {
			if (!_isDisplayed){
				return;
			}

			// Offsets the shared material, so the texture moves on every line using it, not only
			// on this visualizer's lines.
			_lineMaterial.mainTextureOffset += _lineAnimationSpeed;

			if (interval.Tick (Time.unscaledDeltaTime) || _forceDisplay) {
				_forceDisplay = false;

				_users.Clear ();
				_users.AddRange (this.connectedUsers);

				UpdateLines ();

				for (int i = 0; i < _lines.Count; i++) {
					var otherUser = _users [i];
					bool connected = IsConnected (otherUser);

					_users[i]?.outline?.ToggleHighlight(connected, false);

					if (connected) {
						_lines [i].Show (this.building, otherUser.building);
					} else {
						_lines [i].Hide ();
					}
				}
			}
		}

		/// <summary>
		/// Destroys surplus lines or instantiates new ones until there is one per user; for
		/// example, 5 lines and 3 users destroy the last 2.
		/// </summary>
		private void UpdateLines() {
			if (_lines.Count > _users.Count) {
				for (int i = _users.Count; i < _lines.Count; i++) {
					_lines [i].Hide ();
					UnityEngine.Object.Destroy (_lines [i].gameObject);
				}

				_lines.RemoveRange (_users.Count, _lines.Count - _users.Count);
			} else if (_lines.Count < _users.Count) {
				var currentLength = _lines.Count;
				for (int i = currentLength; i < _users.Count; i++) {
					_lines.Add (UnityEngine.Object.Instantiate<LogisticEndpointConnectionLine>(_linePrefab));
				}
			}
		}

		protected virtual void OnDestroy () {
			foreach (var line in _lines) {
				if (line) {
					UnityEngine.Object.Destroy (line.gameObject);
				}
			}
		}
	}
}

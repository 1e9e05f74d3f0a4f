/*
 * Shows floating text at world positions by placing pooled PopupMessage instances at their screen
 * points. DisplayMessage takes an inactive instance from the pool, growing the pool when it is
 * empty. The instance is either shown at once or queued in delayed. Each Update counts delays
 * down, then advances each shown message's state toward 1, moving it along targetOffset and fading
 * it by the curves. A message whose state reaches 1 is deactivated and returned to the pool.
 * Popups appear only while the camera mode is LOCKED or TOPDOWN.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	public class PopupMessage : MonoBehaviour
	{
		/// <summary>
		/// The delay counts down in the same units as state, which are fractions of animationTime.
		/// With animationTime 2, a delay of 0.5 waits one second.
		/// </summary>
		public float delay = 0;
		/// <summary>
		/// Progress from 0 toward 1; the message is retired at 1.
		/// </summary>
		public float state;
		public Text text;
		public Vector3 startPosition;
	}

	public class TextPopupManager : MonoBehaviour {
		/// <summary>
		/// Assigned in Awake.
		/// </summary>
		public static TextPopupManager instance;
		[FormerlySerializedAs("TextPopupPrefab")]
		public PopupMessage textPopupPrefab;
		[FormerlySerializedAs("PopupMessages")]
		public List<PopupMessage> popupMessages;
		[FormerlySerializedAs("Delayed")]
		public List<PopupMessage> delayed;
		[FormerlySerializedAs("AnimationTime")]
		public float animationTime;
		[FormerlySerializedAs("TargetOffset")]
		public Vector3 targetOffset;
		[FormerlySerializedAs("TransparencyCurve")]
		public AnimationCurve transparencyCurve;
		[FormerlySerializedAs("YPositionCurve")]
		public AnimationCurve yPositionCurve;

		[FormerlySerializedAs("RedColor")]
		public Color redColor;
		[FormerlySerializedAs("GreenColor")]
		public Color greenColor;

		/// <summary>
		/// This value is the initial pool size, the growth step when the pool runs dry, and the
		/// starting capacity of all three lists. Awake instantiates this many prefabs.
		/// </summary>
		public int initialPoolCapacity = 1024;

		private Camera _mainCamera;
		private List<PopupMessage> _pool;

		public void DisplayMessage (Vector3 startPosition, string text, Color c, float delay = 0)
		{
			// In any other camera mode the call returns before taking an instance from the pool.
			if (!this.CanShowPopup ()) return;

			if (this._pool.Count == 0)
			{
				this.GrowPool (this.initialPoolCapacity);
			}
			
			// Taking from the end keeps RemoveAt cheap.
			PopupMessage instance = this._pool[this._pool.Count - 1];
			this._pool.RemoveAt (this._pool.Count - 1);
			
			instance.startPosition = startPosition;
			instance.text.text = text;
			instance.text.color = c;
			instance.state = 0;
			Vector3 screenPos = this._mainCamera.WorldToScreenPoint (startPosition);
			// z holds the distance from the camera, so clearing it leaves only the screen x and y.
			screenPos.z = 0;
			instance.transform.position = screenPos;

			if (delay > 0)
			{
				instance.delay = delay;
				delayed.Add (instance);
			}
			else
			{
				instance.gameObject.SetActive (true);
				popupMessages.Add (instance);
			}
		}
		private void GrowPool (int count)
		{
			for (int i = 0; i < count; i++)
			{
				PopupMessage instance = Instantiate (this.textPopupPrefab, this.transform);
				instance.gameObject.SetActive (false);
				this._pool.Add (instance);
			}
		}
		
		private bool CanShowPopup ()
		{
			return	ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.LOCKED ||
					ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.TOPDOWN;
		}
		private void Awake ()
		{
			instance = this;

			this.popupMessages = new List<PopupMessage> (this.initialPoolCapacity);
			this.delayed = new List<PopupMessage> (this.initialPoolCapacity);
			this._pool = new List<PopupMessage> (this.initialPoolCapacity);

			this.GrowPool (this.initialPoolCapacity);
			this._mainCamera = Camera.main;
		}
		private void Update ()
		{

			// p is the state gain per frame. Unscaled time keeps popups moving when the time scale
			// changes. With animationTime 2 at 60 fps, p is 1/120, so a popup lasts 120 frames.
			float p = 1.0f / this.animationTime * Time.unscaledDeltaTime;

			// Iterating backwards keeps RemoveAt from skipping entries.
			for (int i = this.delayed.Count - 1; i >= 0; i--)
			{
				PopupMessage message = this.delayed[i];
				message.delay -= p;
				if (message.delay <= 0)
				{
					this.delayed.RemoveAt (i);
					// A message released here is advanced by the loop below in the same frame.
					this.popupMessages.Add (message);
					message.gameObject.SetActive (true);
				}
			}
			
			for (int i = this.popupMessages.Count - 1; i >= 0; i--)
			{
				PopupMessage message = this.popupMessages[i];

				message.state += p;

				if (message.state >= 1)
				{
					this.popupMessages.RemoveAt (i);
					message.gameObject.SetActive (false);

					this._pool.Add (message);
				}
				else
				{
					// Moves from the start towards start + targetOffset along yPositionCurve, worked out
					// again each frame so it follows camera moves.
					Vector3 position = message.startPosition + this.targetOffset * this.yPositionCurve.Evaluate (message.state);
					Color color = message.text.color;
					// Only alpha comes from the curve. The color set in DisplayMessage is kept.
					color.a = this.transparencyCurve.Evaluate (message.state);
					message.text.color = color;
					Vector3 screenPos = this._mainCamera.WorldToScreenPoint (position);
					screenPos.z = 0;
					message.transform.position = screenPos;
				}
			}
		}
	}
}

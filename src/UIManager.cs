/*
 * Collects the canvases under uiRoot at start and lets a button toggle UI visibility. It does this
 * by flipping the alpha of a CanvasGroup on each canvas that is not in toggleUiIgnored.
 * disableInput passes through to a static flag on RoiGraphicRaycaster, which is reset when this
 * manager is destroyed.
 */
using System;
using System.Linq;
using ProjectAutomata.Events;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	/// <summary>
	/// Responsible for managing the ui visiblity and capturing input for the UI
	/// </summary>
	public class UIManager : ManagerBehaviour<UIManager>
	{
		#region Public Variables

		public GameObject uiRoot;
		[GameDataObjectProperty(typeof(InputButton))]
		public InputButton toggleUiButton;
		[Header("RUNTIME")]
		public CanvasGroup[] toggleCanvasGroups;
		public Canvas[] canvases;

		public CanvasScaler[] canvasScalers;
		public Canvas[] toggleUiIgnored;

		public bool disableInput
		{
			get => RoiGraphicRaycaster.disableInput;
			set => RoiGraphicRaycaster.disableInput = value;
		}

		#endregion

		public void Start()
		{
			canvases = uiRoot.GetComponentsInChildren<Canvas>(true);
			canvasScalers = uiRoot.GetComponentsInChildren<CanvasScaler>(true).Select(c=>c.GetComponent<CanvasScaler>()).Where(c=>c!=null).ToArray();
			// Each toggled canvas gets a CanvasGroup, added if missing; all of them then start at
			// alpha 1.
			toggleCanvasGroups = canvases.Where(c => Array.IndexOf(toggleUiIgnored, c) == -1).Select(Utils.GetOrAddComponent<CanvasGroup>).ToArray();
			Utils.ForEach(toggleCanvasGroups, c=>c.alpha = 1);
		}

		public void Update()
		{
			if (InputManager.GetButtonDown(toggleUiButton) && IsUIToggleAllowed())
			{
				foreach (var c in toggleCanvasGroups)
				{
					// Each group flips on its own; a group at 0.5 goes to 0, not 1.
					c.alpha = c.alpha > 0 ? 0 : 1;
				}
			}
		}

		/// <summary>
		/// Blocked while a tutorial is active, or while a world exists but is not ready; a missing
		/// tutorial manager or world does not block.
		/// </summary>
		private bool IsUIToggleAllowed() => ManagerBehaviour<TutorialManager>.instance?.isTutorialActive != true && World.instance?.isWorldReady != false;

		public override void OnDestroy()
		{
			base.OnDestroy();

			// The flag is static, so it is reset here rather than left blocking input for later
			// scenes.
			disableInput = false;
		}
	}
}

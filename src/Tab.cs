/*
 * A clickable tab that registers with the nearest parent TabsController and shows its content
 * panel while selected. Registration happens in Start, or in a later Update if no controller was
 * found yet, and the controller is notified when the tab is destroyed. Selected and DeSelected
 * swap the graphic and text colors to the controller's active or disabled colors and toggle the
 * tab's VisualController components.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class Tab : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IEventSystemHandler
	{
		private void Awake()
		{
			// Only controllers present at Awake are cached; DeSelected re-enables just these.
			this._visualControllers = base.GetComponents<VisualController>().ToList<VisualController>();
			this._thisGraphic = base.GetComponent<Graphic>();
			this._thisText = base.GetComponentInChildren<Text>();
			this.Controller = base.GetComponentInParent<TabsController>();
		}

		private void Start()
		{
			if (this.Controller)
			{
				this.Controller.AddTab(this);
			}
		}

		private void Update()
		{
			if (this.Controller == null)
			{
				this.Controller = base.GetComponentInParent<TabsController>();
				if (this.Controller)
				{
					this.Controller.AddTab(this);
				}
			}
		}

		private void OnDestroy()
		{
			if (this.Controller)
			{
				this.Controller.RemoveTab(this);
			}
		}

		private void OnDisable()
		{
			if (this.Content && this.disableContentOnDisabled)
			{
				this.Content.SetActive(false);
			}
		}

		[ContextMenu("Select")]
		public void Selected()
		{
			if (this.Content)
			{
				this.Content.SetActive(true);
			}
			if (this._thisGraphic)
			{
				// Selected and DeSelected read colors from Controller, so it must be set whenever
				// this object has a Graphic or Text.
				this._thisGraphic.color = this.Controller.ActiveBackgroundColor;
			}
			if (this._thisText)
			{
				this._thisText.color = this.Controller.ActiveTextColor;
			}
			this._selected = true;
			for (int i = 0; i < this._visualControllers.Count; i++)
			{
				this._visualControllers[i].enabled = false;
			}
			if (this.disableVisualControllersOnSelected)
			{
				// Fetches again rather than using the cache, so controllers added after Awake are
				// also disabled.
				foreach (VisualController visualController in base.GetComponents<VisualController>())
				{
					visualController.enabled = false;
				}
			}
		}

		[ContextMenu("Deselect")]
		public void DeSelected()
		{
			if (this.Content)
			{
				this.Content.SetActive(false);
			}
			if (this._thisGraphic)
			{
				this._thisGraphic.color = this.Controller.DisabledBackgroundColor;
			}
			if (this._thisText)
			{
				this._thisText.color = this.Controller.DisabledTextColor;
			}
			this._selected = false;
			for (int i = 0; i < this._visualControllers.Count; i++)
			{
				this._visualControllers[i].enabled = true;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (this.Controller == null)
			{
				return;
			}
			// Clicking a selected tab only deselects it when Deselectable; otherwise the
			// controller handles the switch.
			if (this._selected && this.Deselectable)
			{
				this.DeSelected();
			}
			else if (!this._selected)
			{
				this.Controller.TabClicked(this);
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
		}

		public void OnPointerUp(PointerEventData eventData)
		{
		}

		public TabsController Controller;

		public GameObject Content;

		public bool StartSelected;

		public bool Deselectable;

		private List<VisualController> _visualControllers;

		private Graphic _thisGraphic;

		private Text _thisText;

		private bool _selected;

		public bool disableContentOnDisabled = true;

		public bool disableVisualControllersOnSelected = true;
	}
}

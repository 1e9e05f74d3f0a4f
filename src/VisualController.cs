using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	/// <summary>
	/// Fades the target graphic between three colour layers, and optionally keeps one controller at
	/// a time in the selected state through a shared static event.
	/// </summary>
	public class VisualController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		/// <summary>
		/// This action will be called when any other visual controller is selected.
		/// </summary>
		private static Action<GameObject> _selectedNewVisualController;

		/// <summary>
		/// The numeric values index both _layers and _layerControllers, so they must stay 0, 1 and
		/// 2.
		/// </summary>
		private enum ColorLayer
		{
			Base = 0,
			Middle,
			Top,
		}

		/// <summary>
		/// The duration the blend (in seconds)
		/// </summary>
		public float TweenSpeed = 0.1f;

		public Color NormalColor;

		public Color HoverColor;

		public Color ClickColor;

		/// <summary>
		/// The current tween interpolation
		/// </summary>
		private float _currentTween;

		/// <summary>
		/// The target color used to interpolate into
		/// </summary>
		private Color _targetColor;

		private readonly List<Color> _layers = new List<Color>();

		private readonly List<bool> _layerControllers = new List<bool>();

		private Color _startColor;

		private bool _initialized;

		public UnityEngine.UI.Graphic TargetGraphic;

		public bool Selectable;

		private bool selected;

		/// <summary>
		/// Resets the selected visual controller (to be called externally)
		/// </summary>
		public static void ResetSelectedVisualController()
		{
			if (_selectedNewVisualController == null)
			{
				return;
			}

			// Passing null matches no controller, so every selected controller deselects.
			_selectedNewVisualController(null);
		}

		/// <summary>
		/// Deselect any controllers.
		/// </summary>
		public static void Deselect()
		{
			if (_selectedNewVisualController != null)
			{
				_selectedNewVisualController(null);
			}
		}

		protected void Awake()
		{
			// Subscribes to the static event. OnDestroy unsubscribes so destroyed objects are not
			// kept alive or called.
			_selectedNewVisualController += OnSelectedNewVisualController;
		}

		private void OnDestroy()
		{
			_selectedNewVisualController -= OnSelectedNewVisualController;
		}

		/// <summary>
		/// Called once on initialization.
		/// </summary>
		private void Start()
		{
			UpdateColors();

			_layerControllers.Add(true);
			_layerControllers.Add(false);
			_layerControllers.Add(false);

			_initialized = true;
		}

		private void OnEnable()
		{
			// Without a graphic there is nothing to tint, so the component removes itself.
			if (TargetGraphic == null)
			{
				Destroy(this);
				return;
			}

			ResetColor();
		}
		
		private void OnDisable()
		{
			if (TargetGraphic == null)
			{
				return;
			}

			OnSelectedNewVisualController(null);

			TargetGraphic.color = NormalColor;
		}

		/// <summary>
		/// Set the layer's unlocked state
		/// </summary>
		/// <param name="layer">Layer requested</param>
		/// <param name="value">Should this layer be set/reset</param>
		private void SetLayer(ColorLayer layer, bool value)
		{
			// Pointer events can arrive before Start. Start is run early so the layer lists exist,
			// and _initialized keeps it from running twice.
			if (!_initialized)
			{
				Start();
			}

			_layerControllers[(int)layer] = value;

			SetColor();
		}
		
		/// <summary>
		/// Lerp into the target color
		/// </summary>
		private void SetColor()
		{
			if (TargetGraphic == null) 
				return;

			// Loop over all color layers in reverse to determine which target color is appropriate
			for (int i = (int)ColorLayer.Top; i >= (int)ColorLayer.Base; i--)
			{
				// The highest active layer wins. For example, while pressed and hovered, the click
				// colour is used.
				if (_layerControllers[i])
				{
					_currentTween = 0;
					_startColor = TargetGraphic.color;
					_targetColor = _layers[i];

					return;
				}
			}
		}

		/// <summary>
		/// The update.
		/// </summary>
		private void Update()
		{
			// A right click that is not over the UI and not during edit mode clears the selection
			// on every instance.
			if (Input.GetMouseButtonDown(1) && !Utils.IsPointerOverUI() && !EditMode.IsAnyEditModeCurrentlyActive())
			{
				Deselect();
			}

			if (!IsDirty())
			{
				return;
			}

			// When the game is paused, deltaTime is 0, so a fixed step of about one 60 fps frame
			// is used instead. With TweenSpeed 0.1 that gives about 0.167 per frame, so the fade
			// finishes in about 6 frames.
			if (Time.timeScale > 0)
			{
				_currentTween += Mathf.Clamp01((1 / TweenSpeed) * Time.deltaTime);
			}
			else
			{
				_currentTween += Mathf.Clamp01((1 / TweenSpeed) * 0.0167f);
			}

			TargetGraphic.color = Color.Lerp(_startColor, _targetColor, _currentTween);
		}

		protected virtual bool IsDirty()
		{
			return _currentTween < 1;
		}

		/// <summary>
		/// This must be called again after changing the colour fields at runtime, because _layers
		/// holds copies of them.
		/// </summary>
		public void UpdateColors()
		{
			_layers.Clear();
			_layers.Add(NormalColor);
			_layers.Add(HoverColor);
			_layers.Add(ClickColor);
		}

		public void ResetColor()
		{
			TargetGraphic.color = NormalColor;
			// Setting start and target to the same colour makes any tween still in progress hold
			// the normal colour.
			_startColor = _targetColor = NormalColor;
		}

		#region Input events handlers

		public void OnPointerEnter(PointerEventData eventData)
		{
			SetLayer(ColorLayer.Middle, true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			SetLayer(ColorLayer.Middle, false);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			SetLayer(ColorLayer.Top, true);
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			// A selectable controller keeps its click colour after release until another one is
			// selected or Deselect is called.
			if (Selectable)
			{
				if (_selectedNewVisualController != null)
				{
					_selectedNewVisualController(gameObject);
				}
			}
			else
			{
				SetLayer(ColorLayer.Top, false);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
		}

		#endregion

		private void OnSelectedNewVisualController(GameObject go)
		{
			if (go == gameObject)
			{
				selected = true;
				SetLayer(ColorLayer.Top, true);
			}
			else if (selected)
			{
				selected = false;
				// The base layer is turned on so that the normal colour is the fallback once the
				// upper layers are off.
				SetLayer(ColorLayer.Base, true);
				SetLayer(ColorLayer.Middle, false);
				SetLayer(ColorLayer.Top, false);
				OnPointerExit(null);
			}
		}
	}
}

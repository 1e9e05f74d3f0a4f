// Stand-in for UnityEngine.EventSystems: the event system (no UI raycasts; scripted clicks go to a named object), event data, handler interfaces, ExecuteEvents.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
		public virtual void Reset() { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public abstract class BaseRaycaster : UIBehaviour
	{
		public virtual Camera eventCamera => null;
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}

	public class PhysicsRaycaster : BaseRaycaster
	{
		public override Camera eventCamera => GetComponent<Camera>();
		/// <summary>
		/// Finds nothing, unlike Unity, which casts physics rays from the camera and appends the
		/// hits.
		/// </summary>
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}

	public class BaseInput : UIBehaviour
	{
		public virtual Vector2 mousePosition => Input.mousePosition;
		/// <summary>
		/// Always true, whereas Unity reports Input.mousePresent.
		/// </summary>
		public virtual bool mousePresent => true;
		public virtual bool GetButtonDown(string buttonName) => Input.GetButtonDown(buttonName);
		public virtual float GetAxisRaw(string axisName) => Input.GetAxisRaw(axisName);
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		public BaseInput inputOverride { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		public static EventSystem current { get => systems.Count > 0 ? systems[0] : null; set { if (value != null) { systems.Remove(value); systems.Insert(0, value); } } }
		public GameObject currentSelectedGameObject { get; private set; }

		protected override void OnEnable() { systems.Add(this); }
		protected override void OnDisable() { systems.Remove(this); }

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, null);
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			GameObject old = currentSelectedGameObject;
			if (old == selected) return;
			currentSelectedGameObject = selected;
			// Unity sends deselect and select events through ExecuteEvents; here
			// OnSelectionChanged is called on each Selectable of the old and new object instead.
			if (old != null) foreach (UI.Selectable s in old.GetComponents<UI.Selectable>()) s.OnSelectionChanged(false);
			if (selected != null) foreach (UI.Selectable s in selected.GetComponents<UI.Selectable>()) s.OnSelectionChanged(true);
		}
		/// <summary>
		/// Always false, unlike Unity, which answers whether the pointer is over an object found by
		/// the raycasters.
		/// </summary>
		public bool IsPointerOverGameObject() => false;
		/// <summary>
		/// Only empties the list, whereas Unity fills it with every raycaster's hits, sorted.
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();

		/// <summary>Delivers a left click (enter, down, up, click) to the active game object of that name; false if none is found.</summary>
		public static bool SimulateClick(string objectName)
		{
			GameObject target = GameObject.Find(objectName);
			if (target == null) return false;
			var data = new PointerEventData(current) { button = PointerEventData.InputButton.Left };
			data.pointerEnter = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerEnterHandler);
			data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			if (current != null) current.SetSelectedGameObject(data.pointerPress);
			ExecuteEvents.Execute(data.pointerPress ?? target, data, ExecuteEvents.pointerUpHandler);
			if (data.pointerPress != null && data.pointerPress.activeInHierarchy) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
			ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerExitHandler);
			return true;
		}
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
		public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
		public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
		public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);

		static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
		{
			var list = new List<T>();
			if (target == null || !target.activeInHierarchy) return list;
			foreach (T h in target.GetComponents<T>())
				if (!(h is Behaviour b) || b.isActiveAndEnabled) list.Add(h);
			return list;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(target);
			foreach (T h in handlers)
			{
				// As the engine: a handler's exception is logged and the event goes on.
				try { functor(h, eventData); }
				catch (System.Exception e) { Debug.LogException(e, target); }
			}
			return handlers.Count > 0;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
			return null;
		}

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
				if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
			return null;
		}
	}
}

/*
 * Forwards a click on a module to every pointer-click handler on its ModuleOwner, so the owner's
 * click handling runs for its modules.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	[RequireComponent(typeof(Module))]
	public class ModuleClickForward : MonoBehaviour, IPointerClickHandler
	{
		public Module module {
			get {
				if (_module == null)
					_module = GetComponent<Module>();
				return _module;
			}
		}

		public void OnPointerClick (PointerEventData eventData)
		{
			foreach (var tmp in this.module.moduleOwner.GetComponents<IPointerClickHandler>()) {
				tmp.OnPointerClick(eventData);
			}
		}

		private Module _module;
	}
}

/*
 * Builds and shows the hover tooltip for the resource node on the same object, filling %n with the
 * upper-cased product name and %a with the current amount. The text is cached and rebuilt only
 * after MarkDirty. It is marked dirty on each open. While this component owns the visible tooltip,
 * each amount change also marks it dirty and pushes the new text into the open tooltip.
 */
using System.Text;
using UnityEngine;

namespace ProjectAutomata {
	public class ResourceNodeTooltip : MonoBehaviour {
		const string NAME_FORMAT_PARAM = "%n";
		const string AMOUNT_FORMAT_PARAM = "%a";
		private LazyComponentRef<ResourceNode> _resource;
		string _resourceName;
		bool _isTooltipOwner;
		string _tooltip;
		private StringBuilder _tooltipBuilder = new StringBuilder();

		[TextArea, Tooltip("Tooltip Format- %n: Resource Name- %a: Resource Amount")]
		public string tooltipFormat = "%n - %a";
		
		[TextArea, Tooltip("Tooltip Format- %n: Resource Name- %a: Resource Amount")]
		public string infiniteResourcesTooltipFormat = "%n";

		private ResourceNode resource => _resource.Get(this);

		string resourceName {
			get {
				if (string.IsNullOrEmpty(_resourceName)) {
					_resourceName = resource.resourceProduct.productName.ToUpper();
				}

				return _resourceName;
			}
		}

		int resourceAmount => resource.resourceAmount;

		public void SetTooltipVisibility(bool tooltipVisible) {
			if (tooltipVisible) {
				MarkDirty();
				SimpleTooltip.OpenTooltip(GetTooltipText(), transform, Vector3.zero);
			} else {
				SimpleTooltip.CloseTooltip();
			}

			_isTooltipOwner = tooltipVisible;
		}

		string GetTooltipText() {
			if (string.IsNullOrEmpty(_tooltip)) {
				_tooltip = BuildTooltip();
			}

			return _tooltip;
		}

		string BuildTooltip() {
			_tooltipBuilder.Clear();
			_tooltipBuilder.Append(GetTooltipFormat());
			_tooltipBuilder.Replace(NAME_FORMAT_PARAM, resourceName);
			_tooltipBuilder.Replace(AMOUNT_FORMAT_PARAM, resourceAmount.ToString());

			return _tooltipBuilder.ToString();
		}

		private string GetTooltipFormat() {
			// In infinite-resource mode a separate format is used, by default showing just the
			// name.
			return ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteResources ? infiniteResourcesTooltipFormat : tooltipFormat;
		}

		void OnResourceAmountChanged(IMineable mineable, int resourceAmount) {
			if (!_isTooltipOwner) {
				return;
			}
			
			MarkDirty();
			SimpleTooltip.instance.SetText(GetTooltipText());
		}

		void MarkDirty() {
			_tooltip = null;
		}

		private void Awake() {
			resource.resourceAmountChanged += OnResourceAmountChanged;
		}

		private void OnDestroy() {
			// Unity's null check on the component skips unsubscribing when the node has already
			// been destroyed.
			if (resource) {
				resource.resourceAmountChanged -= OnResourceAmountChanged;
			}
		}
	}
}

/*
 * Manager that opens a world tooltip for the resource node under the mouse, limited to nodes whose
 * prefab is listed in validNodes. It only reacts when the mouse changes tile, closing any tooltip
 * it opened before looking up the new tile's node.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
	
	public class ResourceNodeTooltipCaster : ManagerBehaviour<ResourceNodeTooltipCaster> {
		const string RESERVER_FORMAT_PARAM = "%r";
		const string AMOUNT_FORMAT_PARAM = "%a";
		
		[GameDataObjectProperty(typeof(ResourceNode))]
		public ResourceNode[] validNodes;
		public string unreservedTooltip;
		public string reservedTooltip;
		public Vector3 offset;

		/// <summary>
		/// Starts at 0, so hovering tile 0 before the mouse has moved elsewhere triggers no lookup.
		/// </summary>
		int _currentTile;
		ResourceNode _currentNode;

		public ResourceNode currentNode => _currentNode;
		
		void Update() {
			if(_currentTile == MousePos.tileIndex)
				return;

			_currentTile = MousePos.tileIndex;

			//if mouse is over UI, forget the current node and return.
			if(EventSystem.current.IsPointerOverGameObject()) {
				if(_currentNode)
					SimpleTooltip.CloseTooltip();
				_currentNode = null;
				return;
			}

			if(_currentNode) {
				SimpleTooltip.CloseTooltip();
				_currentNode = null;
			}

			if(!Tile.IsValid(MousePos.tileIndex))
				return;

			_currentNode = World.instance.resourceNodes.resourceNodes[MousePos.tileIndex];

			if(!_currentNode)
				return;
			if(!Utils.ArrayContains(validNodes, _currentNode.prefab)) {
				_currentNode = null;
				return;
			}

			SimpleTooltip.OpenTooltip(GetTooltipText(_currentNode), _currentNode.transform, offset);
		}

		/// <summary>
		/// %r becomes the reserving building's name in upper case, or empty when unreserved, and %a
		/// the current amount.
		/// </summary>
		private string GetTooltipText(ResourceNode node) => (node.reserved ? reservedTooltip : unreservedTooltip)
			.Replace(RESERVER_FORMAT_PARAM, node.reserver?.buildingName.ToUpper() ?? string.Empty)
			.Replace(AMOUNT_FORMAT_PARAM, node.resourceAmount.ToString());
	}
}

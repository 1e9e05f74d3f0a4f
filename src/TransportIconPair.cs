using UnityEngine;

namespace ProjectAutomata
{

	/**
	 * TransportIcons are kind of weird. To make sure the correct height is applied to them,
	 * they always need a target. (e.g. out/in for forklift on a shipping point)
	 * In case of the destroyed store you will see 3 icons pointing towards it. Because of this we need 2
	 * icons thant will be pointed towards the destroyed store.
	 * This class a simple pair of transport icons that can have 1 or 2 targets.
	 *
	 * The first target is the origine, the 2nd one is the destination. The icons are pointed towards their respective target
	 */
	public class TransportIconPair
	{
		private TransportIcon[] _icons;
		/// <summary>
		/// Index 0 holds the origin and index 1 the destination, matching the icon at the same
		/// index.
		/// </summary>
		private GameObject[] _targets = new GameObject[2];

		public TransportIconPair(GameObject prefab)
		{
			_icons = new TransportIcon[2];
			for (int i = 0; i < _icons.Length; ++i)
			{
				_icons[i] = ManagerBehaviour<PrefabPool>.instance.RequestInstance(prefab).GetComponent<TransportIcon>();
				_icons[i].gameObject.SetActive(true);
				// Icons start hidden; the visible flag is only set by callers or carried over in
				// SetTargets.
				_icons[i].ToggleVisibility(false, true);
			}
		}

		public bool isVisible
		{
			get { return _icons[0].isVisible && _icons[1].isVisible; }
			set
			{
				_icons[0].isVisible = value;
				_icons[1].isVisible = value;
			}
		}

		public void SetTargets(GameObject origin, GameObject destination, bool incoming, SVGImporter.SVGAsset icon)
		{
			// Icons are only rebuilt when a target changes, so calling this repeatedly with the
			// same targets is cheap.
			if (_targets[0] != origin || _targets[1] != destination)
			{
				_targets[0] = origin;
				_targets[1] = destination;
				for (int i = 0; i < _icons.Length; ++i)
				{
					// Keeps each icon's visibility across the re-initialization, because
					// ToggleVisibility below hides it.
					bool isVisible = _icons[i].isVisible;
					_icons[i].ToggleVisibility(false, true);
					if (_icons[i].target != null)
					{
						// An icon must be unregistered from its old target before Initialize binds
						// it to a new one.
						ManagerBehaviour<ObjectIconManager>.instance.UnregisterIcon(_icons[i], _icons[i].target);
					}
					if (_targets[i] != null)
					{
						_icons[i].Initialize(_targets[i]);
						_icons[i].SetSlotInfo(icon, incoming, true);
						_icons[i].isVisible = isVisible;
					}
				}
			}
		}

		/// <summary>
		/// Returns both icons to the pool, so the pair must not be used after this.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < _icons.Length; ++i)
			{
				_icons[i].isVisible = false;
				if (_icons[i].target != null)
				{
					ManagerBehaviour<ObjectIconManager>.instance.UnregisterIcon(_icons[i], _icons[i].target);
				}
                _icons[i].gameObject.SetActive(false);
				ManagerBehaviour<PrefabPool>.instance.ReturnInstance(_icons[i].gameObject);
			}
		}
	}
}

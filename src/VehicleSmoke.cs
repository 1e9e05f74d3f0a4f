/*
 * Attaches a pooled smoke effect to a vehicle and enables particle emission only while the mover
 * is faster than a threshold and not in a tunnel. Start places the instance under smokeTransform.
 * Update re-evaluates the state each frame, and TogglePS does nothing when the state hasn't
 * changed.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[RequireComponent(typeof(IMover))]
	public class VehicleSmoke : MonoBehaviour
	{
		[Header("Configuration")]
		public GameObject prefab;
		public Transform smokeTransform;
		public float movementEmissionThreshold;

		private LazyComponentRef<IMover> _mover;

		[Header("Debug")]
		[SerializeField]
		private ParticleSystem[] particleSystems;
		[SerializeField]
		private GameObject instance;
		[SerializeField]
		private bool psState;

		public IMover mover => _mover.Get(this);

		public void Start()
		{
			instance = PrefabPool.instance.RequestInstance(prefab);
			instance.transform.parent = smokeTransform;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localRotation = Quaternion.identity;
			particleSystems = instance.GetComponentsInChildren<ParticleSystem>();
			// Because psState is set to true first, this call returns early and leaves emission as
			// the prefab had it until Update first changes the state.
			psState = true;
			TogglePS(psState);
		}

		private void TogglePS(bool state)
		{
			if (psState == state)
			{
				return;
			}
			for(var i = 0; i < particleSystems.Length; i++)
			{
				var system = particleSystems[i];
				system.enableEmission = state;
			}
			psState = state;
		}

		public void Update()
		{
			TogglePS(mover.currentMovementSpeed > movementEmissionThreshold && !mover.isInTunnel);
		}
	}
}

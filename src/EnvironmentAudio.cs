/*
 * Sets ambient sound volumes from where the camera looks. Each frame it works out a normalized
 * zoom and the distance from the camera's target tile to the nearest map edge that is entirely
 * water. It then feeds both values through each sound's curves. The edge list starts with all four
 * directions, is pruned once the world is ready, and every source stays silent until then.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class EnvironmentAudio : MonoBehaviour, IWorldReadyListener
	{
		public EnvironmentSound[] environmentSounds;

		public float flybyMaxHeight = 100f;

		private bool ready;

		private List<Direction> shores = new List<Direction>
		{
			Direction.East,
			Direction.South,
			Direction.West,
			Direction.North
		};

		private void Update()
		{
			CameraMode activeMode = ManagerBehaviour<CameraManager>.instance.activeMode;
			float zoom = GetZoom(activeMode);
			int index = Tile.GetIndex(Tile.GetCoordinates(GetTarget(activeMode)));
			// Stays at float.MaxValue when no edge is all water, and the coast curve is then
			// evaluated at that value.
			float coastDistance = float.MaxValue;
			foreach (Direction shore in shores)
			{
				coastDistance = Mathf.Min(Tile.DistanceToBorder(index, shore), coastDistance);
			}
			foreach (EnvironmentSound environmentSound in environmentSounds)
			{
				// For example, maxVolume 0.5, a zoom curve value of 0.8 and a coast curve value of
				// 1 give 0.4, which is then scaled by the ambiance option.
				float volume = environmentSound.maxVolume * environmentSound.zoomFunction.Evaluate(zoom) * environmentSound.coastFunction.Evaluate(coastDistance);
				if (!ready)
				{
					volume = 0f;
				}
				AudioSource[] sources = environmentSound.sources;
				foreach (AudioSource source in sources)
				{
					source.volume = volume * GameOptions.soundAmbianceVolume;
				}
			}
		}

		private float GetZoom(CameraMode mode)
		{
			switch (mode.type)
			{
			case CameraModeType.LOCKED:
			case CameraModeType.TOPDOWN:
				return (mode as LockedCameraMode).normalizedZoom;
			case CameraModeType.FLYBY:
				// Flyby zoom is the camera height over flybyMaxHeight, clamped: a height of 50
				// with the default 100 gives 0.5, and anything above 100 gives 1.
				return Mathf.Clamp01((mode as FlybyCameraMode).transform.position.y / flybyMaxHeight);
			default:
				return 0f;
			}
		}

		private Vector3 GetTarget(CameraMode mode)
		{
			switch (mode.type)
			{
			case CameraModeType.LOCKED:
			case CameraModeType.TOPDOWN:
				return (mode as LockedCameraMode).targetPosition;
			case CameraModeType.FLYBY:
				return (mode as FlybyCameraMode).transform.position;
			default:
				return Vector3.zero;
			}
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			for (int i = 0; i < shores.Count; i++)
			{
				for (int j = 0; j < World.Size; j++)
				{
					// An edge is kept only if every tile along it is water. The first land tile
					// removes it, and i-- keeps the next direction from being skipped after the
					// removal.
					if (!World.Water.IsWater(GetBorderTile(j, shores[i])))
					{
						shores.RemoveAt(i--);
						break;
					}
				}
			}
			ready = true;
		}

		private int GetBorderTile(int index, Direction dir)
		{
			switch (dir)
			{
			// South and North fix the second coordinate at 0 and World.Size - 1, while West and
			// East fix the first; index runs along the edge.
			case Direction.South:
				return Tile.GetIndex(index, 0);
			case Direction.East:
				return Tile.GetIndex(World.Size - 1, index);
			case Direction.North:
				return Tile.GetIndex(index, World.Size - 1);
			case Direction.West:
				return Tile.GetIndex(0, index);
			default:
				return -1;
			}
		}

		[System.Serializable]
		public class EnvironmentSound
		{
			public AudioSource[] sources;

			public AnimationCurve zoomFunction;

			public AnimationCurve coastFunction;

			[Range(0f, 1f)]
			public float maxVolume = 1f;
		}
	}
}

using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Keeps one heat value per world tile: every secondsToUpdate the heat decays by heatDecay and
	/// each registered vehicle adds heatPerVehicle to the tile it stands on. A tile's idle time
	/// counts from the last time a vehicle entered it or it was reset.
	/// </summary>
	public class TrafficHeatmapManager : ManagerBehaviour<TrafficHeatmapManager>, IWorldReadyListener
	{
		public float secondsToUpdate = 1f;
		public float heatPerVehicle = 0.25f;
		public float heatDecay = 0.5f;
		public float maxHeat = 1f;

		public NativeArray<float> heatmapData;

		public bool initialized { get; private set; }

		private readonly Dictionary<Transform, int> _agents = new Dictionary<Transform, int>();
		private readonly Dictionary<int, float> _idleSince = new Dictionary<int, float>();
		private readonly List<Transform> _agentBuffer = new List<Transform>();
		private float _timer;

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (heatmapData.IsCreated)
				heatmapData.Dispose();
			heatmapData = new NativeArray<float>(World.SizeIndex, Allocator.Persistent);
			initialized = true;
		}

		public void RegisterToHeatmap(Transform agent)
		{
			_agents[agent] = -1;
		}

		public void DeregisterFromHeatmap(Transform agent)
		{
			_agents.Remove(agent);
		}

		public void ResetIdleTime(int tile)
		{
			_idleSince[tile] = Time.time;
		}

		public float GetIdleTime(int tile)
		{
			return _idleSince.TryGetValue(tile, out float since) ? Time.time - since : 0f;
		}

		public float GetHeatUnclamped(int tile)
		{
			return initialized ? heatmapData[tile] : 0f;
		}

		public float GetHeatClamped(int tile)
		{
			return Mathf.Clamp01(GetHeatUnclamped(tile) / maxHeat);
		}

		private void Update()
		{
			if (!initialized)
				return;
			_timer -= Time.deltaTime;
			if (_timer > 0f)
				return;
			_timer = secondsToUpdate;

			for (int i = 0; i < heatmapData.Length; i++)
				heatmapData[i] *= heatDecay;

			_agentBuffer.Clear();
			_agentBuffer.AddRange(_agents.Keys);
			foreach (Transform agent in _agentBuffer)
			{
				// A destroyed vehicle that never deregistered is dropped.
				if (!agent)
				{
					_agents.Remove(agent);
					continue;
				}
				int tile = Tile.GetIndex(agent.position);
				if (!Tile.IsValid(tile))
					continue;
				heatmapData[tile] += heatPerVehicle;
				if (_agents[agent] != tile)
				{
					_agents[agent] = tile;
					ResetIdleTime(tile);
				}
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			if (heatmapData.IsCreated)
				heatmapData.Dispose();
			initialized = false;
		}
	}
}

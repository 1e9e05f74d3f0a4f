/*
 * Stress-tests traffic by laying a grid of straight roads across the world and repeatedly sending
 * fleet vehicles along them. Once the world is ready, it finds or creates the state-owned building
 * whose fleet supplies the vehicles, then builds one job per direction for each road. Update
 * dispatches a batch of jobs on each interval tick, cycling through the job list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

public class VehicleTest : MonoBehaviour, ILateWorldReadyListener
{
    private struct JobData
    {
        public int tileFrom;
        public int tileTo;
    }

    private class TestJob : JobPoolJob<TestJob>
    {
        private int _tileTo;
        public TestJob() { }

        public void Setup(JobData data)
        {
            _tileTo = data.tileTo;
        }

        protected override void BuildTasks()
        {
            // The only task is a move to the destination tile.
            tasks.Add(new JITPathfinderMoveTask(_tileTo, default, null));
        }
    }

    public RandomAwait dispatchInterval;
    public int dispatchedTrucksPerUpdate = 10;

    [GameDataObjectProperty(typeof(Building))]
    public Building statePrefab;

    [Header("INFO")]
    public int vehicleCount;
    private List<JobData> _jobs = [];
    private int _jobIndex;
    private JITVehicleFleet _fleet;

    public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
    {
        // A disabled test component does nothing, not even placing roads.
        if(!isActiveAndEnabled) { return; }
        
        // On load the state building already exists, so the first one owned by the state is reused
        // instead of creating another.
        var building = isLoadedFromSavegame
            ? BuildingManager.instance.buildingsList
                .First(x => x.buildingOwner == State.instance)
            : State.CreateBuilding(statePrefab);
        _fleet = building.GetComponent<JITVehicleFleet>();
        
        PlacePaths(isLoadedFromSavegame);
    }

    private void PlacePaths(bool isLoadedFromSavegame)
    {
        List<int> currentPath = new(World.Size);
        // Roads are spaced World.Size / 32 tiles apart; a 256-tile world gives a step of 8, which
        // makes 32 roads each way.
        int step = World.Size / 32;
        for (int x = 0; x < World.Size; x += step)
        {
            for (int y = 0; y < World.Size; y++)
            {
                // With x fixed, this loop traces a full line along one axis; the second loop does
                // the same along the other axis.
                currentPath.Add(Tile.GetIndex(y, x));
            }
            // Roads are placed only on a new game, but the job list is rebuilt either way.
            if (!isLoadedFromSavegame)
                ConnectivityNetworks.Road.realityLayer.PlacePath(currentPath, State.instance);

            // Jobs start and end one tile in from the world edge, in both directions.
            _jobs.Add(new JobData() { tileFrom = currentPath[1], tileTo = currentPath[currentPath.Count - 2] });
            _jobs.Add(new JobData() { tileFrom = currentPath[currentPath.Count - 2], tileTo = currentPath[1] });
            currentPath.Clear();
        }
        for (int y = 0; y < World.Size; y += step)
        {
            for (int x = 0; x < World.Size; x++)
            {
                currentPath.Add(Tile.GetIndex(y, x));
            }
            if (!isLoadedFromSavegame)
                ConnectivityNetworks.Road.realityLayer.PlacePath(currentPath, State.instance);
            _jobs.Add(new JobData() { tileFrom = currentPath[1], tileTo = currentPath[currentPath.Count - 2] });
            _jobs.Add(new JobData() { tileFrom = currentPath[currentPath.Count - 2], tileTo = currentPath[1] });
            currentPath.Clear();
        }
    }
    
    private void Update()
    {
        vehicleCount = VehicleManager.instance.vehicles.Count;
        // Dispatching happens only when the random interval ticks.
        if (!this.dispatchInterval.Tick(Time.deltaTime))
            return;
        if (_jobs.Count == 0)
            return;
        for (int i = 0; i < this.dispatchedTrucksPerUpdate; i++)
        {
            JobData jobData = _jobs[_jobIndex];

            // A job whose start tile is locked is skipped without advancing _jobIndex, so the
            // remaining iterations and later ticks retry the same job.
            if (ManagerBehaviour<TrafficManager>.instance.lockingManager.HasLock(jobData.tileFrom, 0))
            {
                continue;
            }
            ExecuteJob(jobData);
            if (++_jobIndex == _jobs.Count)
                _jobIndex = 0;
        }
    }

    private void ExecuteJob(JobData jobData)
    {
        TestJob job = JobPool<TestJob>.GetPooled();
        job.Setup(jobData);
        
        Vehicle vehicle = _fleet.PullVehicle();
        vehicle.transform.position = Tile.GetPosition(jobData.tileFrom);
        // The vehicle is turned to face from the start tile toward the end tile before the job
        // begins.
        vehicle.transform.rotation = Tile.GetRotation(Tile.GetDirectionNonAdjacent(jobData.tileFrom, jobData.tileTo));
        vehicle.ExecuteJob(job);
    }
}

using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class HqRelocation : ActorComponent
    {
        [SerializeField]
        [GameDataObjectProperty(typeof(Building), null)]
        private Building _hqPrefab;
        private bool _worldReady = false;

        [SavegameSerialized]
        private bool _relocating;
        [SavegameSerialized]
        private HeadquatersVisualsType _visualsType;
        [SavegameSerialized]
        private int _visualsTier;
        [SavegameSerialized]
        private int _hqX;
        [SavegameSerialized]
        private int _hqY;
        [SavegameSerialized]
        private int _hqRotation;

        // Run on main menu.
        public void RelocateHq()
        {
            _relocating = true;
            
            // Save hq location stats.
            var currentHq = Player.localPlayer.hq.GetComponent<Headquarters>();
            _visualsType = currentHq.visualsType;
            _visualsTier = currentHq.visualsTier;
            Tile.GetCoordinates(Tile.GetIndex(currentHq.transform.position), out _hqX, out _hqY);
            _hqRotation = Tile.GetDirection(currentHq.transform.rotation);
            
            // We have to do all this jazz to avoid burning game progress. This is a little bit buggy. The old hq may keep counting as more market points even after the new one is built.
            ForceVisuals(_hqPrefab, _visualsType, _visualsTier);
            // The old HQ is demolished before placement starts, so from here until OnHqBuilt runs
            // the player has no HQ.
            Player.localPlayer.hq.OnDemolish(Player.localPlayer);
            Player.localPlayer.hq = null;
            
            // Build new hq.
            BuildBuildingMode.instance.PrepareAndStart(_hqPrefab, Player.localPlayer, OnHqBuilt);
        }

        // Run on load game and after relocating.
        public void RestoreHq()
        {
            if (!_relocating) return;
            // Puts the HQ back at the saved tile and rotation with the saved visuals.
            var building = Building.Create(_hqPrefab, _hqX, _hqY, (Direction)_hqRotation, Player.localPlayer);
            OnHqBuilt(building);
        }

        private void OnHqBuilt(Building building)
        {
            ForceVisuals(building, _visualsType, _visualsTier);
            Player.localPlayer.hq = building;
            _relocating = false;
        }

        private void ForceVisuals(Building building, HeadquatersVisualsType type, int tier)
        {
            building.GetComponent<Headquarters>().SetVisuals(type, tier, force: true);
        }

        // Try to restore the building as soon as possible.
        private void Update()
        {
            // While build mode is open the player may still place the HQ; once it closes without a
            // build, the saved HQ is restored.
            if (!_worldReady) return;
            if (!_relocating) return;
            if (BuildBuildingMode.instance.enabled) return;
            RestoreHq();
        }

        private void OnDestroy()
        {
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            _worldReady = true;
            // New HQ building has been placed.
            // Ensure same orientation and state.
            if(!isLoadedFromSavegame) return;
            if(!_relocating) return;
            RestoreHq();
        }
    }
}

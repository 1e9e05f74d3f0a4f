/*
 * Keeps an undo stack of the buildings the local player places while the game is paused. Pressing
 * the undo button refunds the newest building's paid amount from the state to the player and
 * demolishes it. The stack is filled from BuildBuildingMode's OnSomethingWasBuilt event, emptied
 * whenever the game is not paused, and trimmed through each stacked building's onDemolish handler.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class BuildModeUndo : ManagerBehaviour<BuildModeUndo>
    {
        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent undoAudioEvent;
        private bool _canPushBuildings;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton undoButton;
        private List<Building> _buildingStack = new List<Building>();

        public bool canUndo
        {
            get
            {
                return _buildingStack.Count > 0;
            }
        }

        private void Awake()
        {
            BuildBuildingMode.instance.OnSomethingWasBuilt += OnSomethingBuilt;
        }

        private void Update()
        {
            // Checked every frame: any unpaused frame discards all entries, so undo only covers
            // the current pause.
            _canPushBuildings = ManagerBehaviour<SpeedControls>.instance.isPaused;
            if (!_canPushBuildings && _buildingStack.Count > 0)
                _buildingStack.Clear();

            if (InputManager.GetButtonDown(undoButton))
            {
                UndoLastAction();
            }
        }

        /// <summary>
        /// Swaps the entry in place, keeping its position, and does nothing if the old entry is
        /// absent.
        /// </summary>
        public void ReplaceEntry(Building oldEntry, Building newEntry)
        {
            if (_buildingStack.Contains(oldEntry))
                _buildingStack[_buildingStack.IndexOf(oldEntry)] = newEntry;
        }

        public void UndoLastAction()
        {
            if (EditMode.IsAnyEditModeCurrentlyActive())
                return;

            if (_buildingStack.Count <= 0)
                return;

            Building lastBuilding = _buildingStack[_buildingStack.Count - 1];
            // The handler is detached first, so OnBuildingDemolished does not run for this
            // demolition. RemoveAt then drops the entry after the refund and the demolish.
            lastBuilding.onDemolish -= OnBuildingDemolished;
            
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(State.instance.Get<IMoneyAgent>(), Player.localPlayer.Get<IMoneyAgent>(), lastBuilding.paidToBuildAmount, ManagerBehaviour<MoneyManager>.instance.buildingRefundCategory, lastBuilding.transform.position);
            lastBuilding.OnDemolish(Player.localPlayer);
            _buildingStack.RemoveAt(_buildingStack.Count - 1);

            PlayUndoSound();
        }

        public bool IsInStack(Building building)
        {
            return _buildingStack.Contains(building);
        }

        public void RemoveFromStack(Building building)
        {
            _buildingStack.Remove(building);
        }

        private void PlayUndoSound()
        {
            if (undoAudioEvent)
                SoundManager.Instance.PlayOneShot(undoAudioEvent, null, GameOptions.soundEffectsValue);
        }

        private void OnSomethingBuilt(Building building)
        {
            if (building.buildingOwner != Player.localPlayer)
                return;

            if (!_canPushBuildings)
                return;

            // A building that cannot be undone empties the whole stack, so nothing placed before
            // it can be undone.
            if (building.GetComponent<IBuildModeInfo>() is IBuildModeInfo buildModeInfo && !buildModeInfo.CanBeUndone())
            {
                _buildingStack.Clear();
                return;
            }

            building.onDemolish += OnBuildingDemolished;
            _buildingStack.Add(building);
        }

        private void OnBuildingDemolished(Building building, IActor demolisher, IActor owner)
        {
            if (_buildingStack.Contains(building))
                _buildingStack.Remove(building);
        }
    }
}

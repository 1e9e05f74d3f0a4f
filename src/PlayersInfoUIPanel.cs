/*
 * Lists players in a panel. When the world becomes ready it rebuilds one view model per actor that
 * is a player with a statistics agent, starting the local player's row expanded. Afterwards it
 * drops rows for actors that deregister.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    public class PlayersInfoUIPanel : MonoBehaviour, IWorldReadyListener
    {
        public PlayerInfoViewModel.PlayerBuildingsCountInfo[] buildingCountInfo;
        public List<PlayerInfoViewModel> players = new List<PlayerInfoViewModel>();
        public List<string> cashflowLabels;
        public Color[] cahsflowColors;

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            this.players.Clear();
            foreach (IActor item in ManagerBehaviour<ActorManager>.instance.actors)
            {
                if (!(item is IPlayer player))
                {
                    continue;
                }
                
                IStatisticsAgent component = player.Get<IStatisticsAgent>();

                // Players without a statistics agent are logged and left out of the list.
                if (component == null)
                {
                    Debug.LogError($"Player {player} has no {typeof(IStatisticsAgent)} component!");
                    continue;
                }

                PlayerInfoViewModel playerInfoViewModel =
                    new PlayerInfoViewModel(component, item, buildingCountInfo, cashflowLabels, cahsflowColors);

                this.players.Add(playerInfoViewModel);

                if (item == Player.localPlayer)
                {
                    playerInfoViewModel.ToggleExpandInfo();
                }
            }

            // Rows are only added above, so players registered after this point get no row.
            ManagerBehaviour<ActorManager>.instance.actorDeregistered += OnActorDeregistered;
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<ActorManager>.instance != null)
            {
                ManagerBehaviour<ActorManager>.instance.actorDeregistered -= OnActorDeregistered;
            }
        }

        /// <summary>
        /// Matches by id, so every row for that actor is removed.
        /// </summary>
        private void OnActorDeregistered(IActor actor) =>
            this.players.RemoveAll(viewModel => viewModel.id == actor.id);

        /// <summary>
        /// Shows or hides the panel by flipping its own game object's active state.
        /// </summary>
        public void TogglePanel() => gameObject.SetActive(!gameObject.activeSelf);
    }
}

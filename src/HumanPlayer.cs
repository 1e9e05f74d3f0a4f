/*
 * Binds the scene's HumanPlayer as the static local player, gives it an actor id and registers it
 * with the actor manager, then applies the configured player name and color once the world is
 * ready; its HQ relocation component is fetched lazily.
 */
using System.Linq;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class HumanPlayer : Player
    {
        private LazyComponentRef<HqRelocation> _hqRelocation;
        public HqRelocation hqRelocation => _hqRelocation.Get(this);

        [SavegameEntityConstructor]
        public static HumanPlayer Create(int id = -1)
        {
            // A negative id, the default, asks the actor manager for a fresh one; a non-negative
            // id is kept as given.
            id = id < 0 ? ManagerBehaviour<ActorManager>.instance.GetUniqueActorId() : id;
            localPlayer = FindObjectOfType<HumanPlayer>();
            localPlayer.id = id;
            localPlayer._constructorParameters = new object[] {id};
            ManagerBehaviour<ActorManager>.instance.RegisterActor(localPlayer);

            return localPlayer;
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            if (!isLoadedFromSavegame && ReferenceEquals(localPlayer, null)) Create();
            localPlayer.actorName = GameOptions.playerName;
            localPlayer.color =
                GameData.instance.GetAssetsRO(typeof(PlayerColors)).Cast<PlayerColors>().FirstOrDefault()
                    ?.colors[GameOptions.playerColorIndex] ?? localPlayer.color;
        }
    }
}

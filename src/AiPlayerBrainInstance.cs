/*
 * Links one AI player to a brain asset and to a state that goes into savegames. Initialize must
 * run first: it creates a fresh state for a new game, or keeps the deserialized _state on load,
 * and then initializes that state. TakeTurn and Tick pass straight through to the brain with the
 * stored player.
 */
namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class AiPlayerBrainInstance
    {
        #region Data

        public AiPlayerBrain _brainImpl;

        #endregion
        #region State

        [SavegameSerialized] private AiPlayerBrainState _state;
        private AiPlayer _player;

        public AiPlayerBrainState state => _state;

        #endregion
        #region Initialization

        public virtual void Initialize(AiPlayer player, AiPlayerBrain brainImpl, bool isLoadedFromSavegame = false)
        {
            _player = player;
            _brainImpl = brainImpl;
            
            if (!isLoadedFromSavegame)
            {
                _state = _brainImpl.CreateEmptyState();
            }

            _state.Initialize(_player, _brainImpl, isLoadedFromSavegame);
        }

        public virtual void Dispose()
        {
            _state.Dispose();
        }

        #endregion
        #region Event handlers

        public void TakeTurn()
        {
            _brainImpl.TakeTurn(_player);
        }

        public AiPlayerTurnResult Tick()
        {
            return _brainImpl.Tick(_player);
        }

        #endregion
    }
}

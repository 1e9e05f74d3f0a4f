/*
 * Base for player actors, holding the headquarters building. The setter raises onHqBuilt only when
 * the reference changes to a different building that is not null. ReferenceEquals compares
 * references directly and bypasses any overloaded equality operator.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class Player : Actor, IPlayer
    {
        [SavegameSerialized]
        protected Building _hq;

        public static HumanPlayer localPlayer { get; protected set; }
        
        public static bool localPlayerExists => !ReferenceEquals(localPlayer, null);

        public Building hq
        {
            get => _hq;
            set
            {
                if (!ReferenceEquals(_hq, value))
                {
                    _hq = value;
                    if (!ReferenceEquals(_hq, null))
                    {
                        onHqBuilt?.Invoke(_hq.GetComponent<Headquarters>());
                    }
                }
            }
        }

        public bool hqBuilt => !ReferenceEquals(hq, null);

        public event Action<Headquarters> onHqBuilt;
    }
}

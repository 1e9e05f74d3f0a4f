/*
 * One bid: who placed it and the amount, both read-only from outside. What the amount means
 * depends on the bid controller. The parameterless constructor is used for savegame loading.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class Bid
    {
        [SavegameSerialized] protected IActor _bidder;
        [SavegameSerialized] protected float _amount;

        public Bid()
        {
        }

        public Bid(IActor bidder, float amount)
        {
            _amount = amount;
            _bidder = bidder;
        }

        public IActor bidder => _bidder;
        public float amount => _amount;
    }
}

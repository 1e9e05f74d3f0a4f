/*
 * Settlement-wide product figures. Each method sums the matching Shop method over the settlement's
 * current shops. Overloads that take an actor limit the figures to that actor, and the others ask
 * the shops for totals. The period and date-range variants choose the time window, and with no
 * shops every result is 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class SettlementProductStatistics : SettlementBehaviour
    {
        /// <summary>
        /// Read on every call, so shops that are added or removed show up at once.
        /// </summary>
        private List<Shop> shops { get { return settlement.buildings.shops; } }

        public int GetDemand( ProductDefinition product, IActor actor )
        {
            int demand = 0;
            foreach (var shop in shops)
            {
                demand += shop.GetDemand( product, actor );
            }
            return demand;
        }

        public int GetSoldCount( ProductDefinition product, GamePeriod period, IActor actor )
        {
            int counts = 0;
            foreach ( var shop in shops )
            {
                // The Shop methods take the actor first, unlike these overloads, which take the
                // product first.
                counts += shop.GetSoldCount( actor, product, period );
            }
            return counts;
        }

        public int GetSoldCount( ProductDefinition product, GamePeriod period )
        {
            int count = 0;
            foreach ( var shop in shops )
            {
                count += shop.GetSoldCount( product, period );
            }
            return count;
        }

        public int GetSoldCount( ProductDefinition product, GameDate from, GameDate to, IActor actor )
        {
            int count = 0;
            foreach ( var shop in shops )
            {
                count += shop.GetSoldCount( actor, product, from, to );
            }
            return count;
        }

        public int GetSoldCount( ProductDefinition product, GameDate from, GameDate to )
        {
            int counts = 0;
            foreach ( var shop in shops )
            {
                counts += shop.GetSoldCount( product, from, to );
            }
            return counts;
        }

        public int GetSalesFigures( ProductDefinition product, GameDate from, GameDate to, IActor actor )
        {
            int count = 0;
            foreach ( var shop in shops )
            {
                count += shop.GetSalesFigures( actor, product, from, to );
            }
            return count;
        }

        public int GetStoredCount( ProductDefinition product )
        {
            int counts = 0;
            foreach ( var shop in shops )
            {
                // Counts the stock held in shop storage right now, not sales.
                counts += shop.storage.Count( product );
            }
            return counts;
        }
    }
}

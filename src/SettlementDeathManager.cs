/*
 * Ends a settlement whose population has reached zero. Once the world is ready, it checks at every
 * day end and, when the settlement is alive with no population, runs KillSettlement and stops
 * listening. KillSettlement replaces the town center, clears routes and transport requests aimed
 * at the settlement's shops or contract target, disables recipe users, clears contracts and
 * advancement, and kills the buildings. It then marks the settlement dead, so a second call
 * returns at once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class SettlementDeathManager : SettlementBehaviour, ISettlementDeathManager
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building deadTownCenterPrefab;

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            // This subscription is made for both new and loaded games. OnDestroy removes it only
            // when TimeManager.instance still passes Unity's object check.
            TimeManager.instance.onDayEnd += OnDayEnd;
        }

        void OnDestroy()
        {
            if ( TimeManager.instance )
            {
                TimeManager.instance.onDayEnd -= OnDayEnd;
            }
        }

        void OnDayEnd( GameDate date )
        {
            // Early returns:
            if      ( settlement.isDead )
                return;

            if      ( settlement.population > 0 )      // One last check, if the population reaches 0 and the settlement is still not dead, we kill it.
                return; 

            KillSettlement();
            // Unsubscribing after the kill stops later days from running this handler at all.
            TimeManager.instance.onDayEnd -= OnDayEnd;
        }

        public void KillSettlement()
        {
            if ( settlement.isDead )
                return;

            // Order matters
            ReplaceTownCenter();
            ClearAllDestinations();
            DisableRecipeUsers();
            ClearAllContracts();
            KillAllBuildings();

            // The dead flag is set only after every step has run, so the early return above guards
            // only against calls made after a finished kill.
            settlement.isDead = true;
            Debug.Log( string.Format("Settlement '{0}' was killed.", settlement.settlementName) );
        }

        void ReplaceTownCenter()
        {
            var center = settlement.region.regionalBuilding;
            // Position and facing are read before the demolition, so the replacement is placed on
            // the same tile with the same rotation.
            var pos = Tile.GetCoordinates( center.transform.position );
            var rotation = (Direction)Tile.GetDirection( center.transform.rotation );

            var demolishables = ListPool< IDemolishable >.Get();
            demolishables.Add( center );
            Demolish.All( demolishables, settlement );
            ListPool< IDemolishable >.Return( demolishables );

            // With no dead prefab assigned, the center is still demolished but no replacement is
            // placed.
            if ( deadTownCenterPrefab )
            {
                settlement.region.regionalBuilding = Building.Create( deadTownCenterPrefab, pos.x, pos.y, rotation, settlement );
            }
        }

        void ClearAllDestinations()
        {
            // The logistics of the contract target and of every shop are collected into a set, so
            // every building in the world can be checked against them in one pass.
            var watchList = new HashSet<BuildingLogistics>();
            if ( settlement.buildings.contractTarget )
            {
                watchList.Add( settlement.buildings.contractTarget.logistics );
            }
            foreach ( var shop in settlement.buildings.shops )
            {
                watchList.Add( shop.logistics );
            }

            foreach ( var building in BuildingManager.instance.buildingsList )
            {
                var destManager = building.GetComponent<ManualDestinationManager>();
                if ( destManager )
                {
                    // Iterates backwards so the loop stays valid if clearing a slot removes it
                    // from the list.
                    for ( var i = destManager.slots.Count - 1; i >= 0; i-- )
                    {
                        var slot = destManager.slots[ i ];
                        if ( slot.destination && watchList.Contains( slot.destination ) )
                        {
                            slot.Clear();
                        }
                    }
                }

                var transportManager = building.GetComponent<BuildingTransportManager>();
                if ( transportManager )
                {
                    foreach ( var logistics in watchList )
                    {
                        // Cancels this building's transport requests whose destination is one of
                        // the watched buildings.
                        transportManager.CancelRequestsWithDestination( logistics.building );
                    }
                }
            }
        }

        void DisableRecipeUsers()
        {
            foreach ( var user in settlement.buildings.recipeUsers )
            {
                user.building.SetStateFlag( BuildingStateFlags.UserEnabled, false );
            }
        }

        void ClearAllContracts()
        {
            var manager = settlement.contracts;
            if ( manager.hasContract )
            {
                // First the settlement's own contract is rejected. Then every active contract of
                // the local player that this settlement issued is cleared, and finally the
                // advancement is cancelled.
                manager.RejectContract();
            }

            foreach ( var contract in Player.localPlayer.Get<IContractsAgent>().activeContracts )
            {
                if ( contract.issuer.Equals( settlement ) )
                {
                    contract.ClearContract();
                }
            }

            settlement.advancement.CancelAdvancement();
        }

        void KillAllBuildings()
        {
            settlement.buildings.ForEach( building =>
                {
                    // Buildings with no IKillable component are skipped by the null-conditional
                    // call.
                    building.GetComponent<IKillable>()?.Kill();
                } );
        }
    }

}

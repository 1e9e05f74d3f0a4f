/*
 * Turns static event data into live events for an agent, either on request or by picking at random
 * from the current month's event data. WorldEventCreator does the creation. If a random pick
 * equals an event the agent already holds, it is handed back to the creator and another pick is
 * tried.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class StaticWorldEventsTrigger : WorldEventsTrigger<StaticWorldEventData, StaticWorldEvent>
    {
        public override void TriggerEvent(StaticWorldEventData data, IWorldEventAgent agent)
        {
            TriggerEvent(data, agent, null);
        }

        public override void TriggerEvent(StaticWorldEventData data, IWorldEventAgent agent, WorldEventCreationParams parameters)
        {
            // When this is reached from the two-argument overload, parameters is null.
            var staticEvent = WorldEventCreator.CreateStaticEvent(data, agent.actor, parameters);
            
            if (staticEvent == null)
            {
                Debug.LogErrorFormat("Cannot trigger event '{0}', data is null", data.eventName);
                return;
            }

            agent.ActivateEvent(staticEvent);
        }

        protected override StaticWorldEvent GetRandomEvent(GameDate gameDate, IWorldEventAgent agent)
        {
            // Limiting the attempts means a month whose events are all already active ends with
            // null instead of looping forever.
            const int MAX_TRIES = 10;
            for (int i = 0; i < MAX_TRIES; i++)
            {
                IList<StaticWorldEventData> dataList = _eventDataByMonth[gameDate.Month];
                if (dataList.Count == 0)
                {
                    Debug.LogWarningFormat("No events defined for month {0}.", gameDate.Month);
                    return null;
                }

                StaticWorldEventData data = null;
                StaticWorldEvent created = null;
            
                try
                {
                    // With int arguments, Random.Range excludes the upper bound, so the index
                    // always falls inside the list.
                    data = dataList[UnityEngine.Random.Range(0, dataList.Count)];
                    created = WorldEventCreator.CreateStaticEvent(data, agent.actor);

                    if (created == null)
                    {
                        continue;
                    }
                    
                    // A duplicate is recycled before the next attempt so that the discarded
                    // instance goes back to the creator.
                    if (agent.HasEvent(created))
                    {
                        WorldEventCreator.RecycleEvent(created);
                        continue;
                    }
                }
                catch (Exception e)
                {
                    // Any exception stops the whole search instead of trying other data. The
                    // partly created event, if there is one, is recycled.
                    Debug.LogErrorFormat("Exception while creating event '{0}': {1}.", data.eventName, e);
                    WorldEventCreator.RecycleEvent(created);
                    return null;
                }

                return created;
            }

            return null;
        }

        public override void InitializeEvents()
        {
            base.InitializeEvents();
        }
    }
}

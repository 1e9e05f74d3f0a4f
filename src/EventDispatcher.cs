/*
 * Routes events by their compile-time type to handlers keyed by receiver object. AddReceiver
 * registers one handler per receiver and event type. DispatchEvent invokes every handler stored
 * under typeof(TEvent). RemoveReceiver and the two Clear methods undo registrations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class EventDispatcher : ManagerBehaviour<EventDispatcher>
    {
        private readonly Dictionary<Type, Dictionary<object, Delegate>> _handlersByReceiverByEventType =
            new Dictionary<Type, Dictionary<object, Delegate>>();
        
        /// <summary>
        /// The lookup uses the exact type argument, so receivers registered under a different type
        /// argument, base types included, are not called.
        /// </summary>
        public void DispatchEvent<TEvent>(TEvent e)
        {
            if (!_handlersByReceiverByEventType.TryGetValue(typeof(TEvent), out var handlersByReceiver))
                return;

            // Handlers are copied first, so a handler may add or remove receivers for this event type
            // during dispatch.
            foreach (var handler in new List<Delegate>(handlersByReceiver.Values))
            {
                ((Action<TEvent>) handler)(e);
            }
        }

        public void AddReceiver<TEvent>(object receiver, Action<TEvent> handler)
        {
            var eventType = typeof(TEvent);
            if (!_handlersByReceiverByEventType.TryGetValue(eventType, out var handlersByReceiver))
            {
                handlersByReceiver = new Dictionary<object, Delegate>();
                _handlersByReceiverByEventType[eventType] = handlersByReceiver;
            }
            
            // Registering the same receiver again replaces its earlier handler instead of adding a
            // second one.
            handlersByReceiver[receiver] = handler;
        }

        public void RemoveReceiver<TEvent>(object receiver)
        {
            if (!_handlersByReceiverByEventType.TryGetValue(typeof(TEvent), out var handlersByReceiver))
                return;
            
            handlersByReceiver.Remove(receiver);
        }

        public void Clear<TEvent>()
        {
            if (!_handlersByReceiverByEventType.TryGetValue(typeof(TEvent), out var handlersByReceiver))
                return;
            
            handlersByReceiver.Clear();
        }

        /// <summary>
        /// Empties the handlers of every event type but keeps the per-type dictionaries.
        /// </summary>
        public void Clear()
        {
            foreach (var handlersByReceiver in _handlersByReceiverByEventType.Values)
            {
                handlersByReceiver.Clear();
            }
        }
    }
}

/*
 * Broadcasts a parameterless event to GameEventListener components that register with this asset,
 * calling each one's onEventRaised when Raise runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Events
{
    [CreateAssetMenu(fileName = "New GameEvent", menuName = "ZALRILIX/GameEvent")]
    public class GameEvent : ScriptableObject
    {
        private List<GameEventListener> listeners =
            new List<GameEventListener>();

        public void Raise()
        {
            // Walks the list backwards, so a listener that unregisters itself during its callback
            // removes an entry already visited and does not shift one still pending.
            for (int i = listeners.Count - 1; i >= 0; i--)
                listeners[i].onEventRaised();
        }

        public void RegisterListener(GameEventListener listener)
        {
            // Duplicates are ignored, so one listener fires at most once per Raise.
            if (listeners.Contains(listener) == false)
                listeners.Add(listener);
        }

        public void UnregisterListener(GameEventListener listener)
        {
            listeners.Remove(listener);
        }
    }
}

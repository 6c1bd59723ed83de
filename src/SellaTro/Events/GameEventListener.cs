/*
 * Forwards a GameEvent to an Inspector-set UnityEvent, staying subscribed only while enabled;
 * gameEvent must be assigned before the component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro.Events
{
    public class GameEventListener : MonoBehaviour
    {
        public GameEvent gameEvent;
        public UnityEvent OnEventRaised;
        void OnEnable() => gameEvent.RegisterListener(this);
        void OnDisable() => gameEvent.UnregisterListener(this);
        public void onEventRaised() => OnEventRaised?.Invoke();
    }
}

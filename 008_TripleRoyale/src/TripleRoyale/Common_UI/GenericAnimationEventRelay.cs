/*
 * Lets an animation event pick a relay by its AnimationEventType and invokes the UnityEvent paired
 * with that type in the inspector list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TripleRoyale.Common_UI
{
    public class GenericAnimationEventRelay : MonoBehaviour
    {
        #region Serialized Fields
        
        [SerializeField]
        List<EventTypeCouple> eventRelays;
        
        #endregion

        #region Public methods

        public void FireEvent(AnimationEventType eventType)
        {
            // Only the first matching entry fires, and a type with no entry does nothing.
            eventRelays.Find(x => x.eventType == eventType)?.unityEvent.Invoke();
        }
        
        #endregion
    }

    [Serializable]
    public class EventTypeCouple
    {
        public AnimationEventType eventType;
        public UnityEvent unityEvent;
    }
}

/*
 * Detects single-finger swipes and reports them through four direction events. A touch start
 * records position and time, and marks the touch as counting if no tag filter is set or if a UI
 * raycast hits an object with TouchDetectObjectTag. A touch end records position and time and, if
 * the touch counted, classifies the movement. SwipeRegistrar creates this component and sets its
 * tag and subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utils.GestureDetection
{
    public class GestureManager : MonoBehaviour
    {
        /// <summary>
        /// Minimum movement along an axis, in screen pixels, for that axis to report a swipe.
        /// </summary>
        private const float SwipeThreshold = 25f;
        /// <summary>
        /// A gesture must last longer than this many seconds; quicker touches raise no event.
        /// </summary>
        private const float TimeThreshold = 0.1f;

        private Vector2 _inputDown;
        private Vector2 _inputUp;

        private System.DateTime _inputDownTime;
        private System.DateTime _inputUpTime;
        private bool _isObjectDetected;
        internal string TouchDetectObjectTag;

        internal event System.Action<string> SwipeLeft;
        internal event System.Action<string> SwipeRight;
        internal event System.Action<string> SwipeUp;
        internal event System.Action<string> SwipeDown;

        // Update is called once per frame
        private void Update()
        {
            // Frames with no touch or with several touches are skipped, so a touch that ends while
            // a second finger is down is not evaluated.
            if (Input.touchCount != 1) return;

            if (Input.touches[0].phase.Equals(TouchPhase.Began))
            {
                TaggedObjectTouchDetection();
                _inputDown = Input.touches[0].position;
                _inputDownTime = System.DateTime.Now;
            }

            if (!Input.touches[0].phase.Equals(TouchPhase.Ended)) return;

            _inputUp = Input.touches[0].position;
            _inputUpTime = System.DateTime.Now;
            // The flag is cleared after every touch end, so each swipe needs its own qualifying
            // start.
            if (_isObjectDetected)
            {
                CheckSwipe();
            }

            _isObjectDetected = false;
        }

        private void TaggedObjectTouchDetection()
        {
            _isObjectDetected = false;
            // With no tag set, every touch counts; otherwise an EventSystem raycast at the touch
            // point must hit at least one object carrying the tag.
            if (!string.IsNullOrEmpty(TouchDetectObjectTag))
            {
                var pointerEventData = new PointerEventData(EventSystem.current);
                var results = new List<RaycastResult>();

                pointerEventData.position = Input.touches[0].position;
                EventSystem.current.RaycastAll(pointerEventData, results);
                foreach (var t in results)
                {
                    if (t.gameObject.tag.Equals(TouchDetectObjectTag))
                    {
                        _isObjectDetected = true;
                    }
                }
            }
            else
            {
                _isObjectDetected = true;
            }
        }

        private void CheckSwipe()
        {
            // Wall-clock duration from DateTime.Now between touch start and touch end.
            var gestureTime = (float)_inputUpTime.Subtract(_inputDownTime).TotalSeconds;

            var inputDirection = _inputUp - _inputDown;
            
            Debug.Log($"*** {_inputUp} - {_inputDown} = {inputDirection.x} SwipeTime - {gestureTime}");

            // The axes are tested independently, so a diagonal move can raise one horizontal and
            // one vertical event, each with the argument scroll. Example: start (100,100) and end
            // (160,90) after 0.3 s give x 60, above 25, so SwipeRight fires; y of -10 raises
            // nothing.
            if (gestureTime > TimeThreshold)
            {
                if (Mathf.Abs(inputDirection.x) > SwipeThreshold)
                {
                    if (inputDirection.x > 0)
                    {
                        SwipeRight?.Invoke("scroll");
                    }
                    else
                    {
                        SwipeLeft?.Invoke("scroll");
                    }
                }

                if (Mathf.Abs(inputDirection.y) > SwipeThreshold)
                {
                    if (inputDirection.y > 0)
                    {
                        SwipeUp?.Invoke("scroll");
                    }
                    else
                    {
                        SwipeDown?.Invoke("scroll");
                    }
                }
            }
        }
    }
}

/*
 * Plays DoTweenAnimationSequencer sequences from keyboard and left mouse button input, checked
 * once per frame in Update. Key entries fire on the frame their key goes down. Mouse entries fire
 * on press, on release, or once per hold; the once-per-hold case is guarded by the isPlaying
 * latch, which clears on release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DS.HUD {
    [Serializable]
    public class DoTweenSequence {
        public DoTweenAnimationSequencer sequence;
        public KeyCode key;
    }
    
    [Serializable]
    public class DoTweenMouseClick {
        public DoTweenAnimationSequencer sequence;
        public ClickType clickType;
    }

    public class DoTweenSequencePlayer : MonoBehaviour {
        [SerializeField] private List<DoTweenSequence> doTweenSequenceList;
        [SerializeField] private List<DoTweenMouseClick> _doTweenMouseClick;

        /// <summary>
        /// A single latch shared by every MouseClick entry. It is set when such an entry plays and
        /// cleared on left-button release, so while the button is held only the first MouseClick
        /// entry in the list plays, and only once.
        /// </summary>
        private bool isPlaying;

        private void Start() {
            isPlaying = false;
        }

        private void Update() {
            if (Input.anyKey)
                foreach (var doTweenSequence in doTweenSequenceList.Where(list => Input.GetKeyDown(list.key)))
                    doTweenSequence.sequence.Play();

            // The latch clears here, before the click loop, so a press on any later frame can
            // trigger MouseClick entries again.
            if (Input.GetMouseButtonUp(0) && isPlaying) isPlaying = false;
            
            
            if(_doTweenMouseClick.Count > 0){
                foreach (var mouseClick in _doTweenMouseClick) {
                    switch (mouseClick.clickType) {
                        case ClickType.MouseDown:
                            if(Input.GetMouseButtonDown(0))
                                mouseClick.sequence.Play();
                            break;
                        case ClickType.MouseUp:
                            if(Input.GetMouseButtonUp(0))
                                mouseClick.sequence.Play();
                            break;
                        case ClickType.MouseClick:
                            if(!isPlaying && Input.GetMouseButton(0)) {
                                mouseClick.sequence.Play();
                                isPlaying = true;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
    }
}

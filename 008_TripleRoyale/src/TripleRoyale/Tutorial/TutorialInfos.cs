/*
 * Serializable data describing tutorials, stored in a ScriptableObject asset created from the
 * ScriptableObjects menu. Each TutorialInfo has a key, a trigger and an ordered list of Steps.
 * Each Step bundles what TileMarker, TutorialDialogBoxController and TutorialDismissal read for
 * one tutorial screen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.Tutorial
{
    [CreateAssetMenu(fileName = "TutorialInfo", menuName = "ScriptableObjects/SpawnTutorialInfoSO", order = 1)]
    public class TutorialInfos : ScriptableObject
    {
        public List<TutorialInfo> tutorialInfos;
    }
    
    [System.Serializable]
    public class TutorialInfo
    {
        public TutorialKey         tutorialKey;
        public bool                shouldHappenOnce;
        public List<Step>          steps;
        public Trigger trigger;
        public MarkTutorialSeenTrigger markTutorialSeenTrigger;
    }

    [System.Serializable]
    public class Step
    {
        /// <summary>
        /// When set, TileMarker puts the hand on the TileTutorial layer; otherwise it uses the Tile
        /// layer.
        /// </summary>
        public bool            showOverlay;
        /// <summary>
        /// TileMarker shows the hand for Hand and removes it for None.
        /// </summary>
        public MarkerType      markerType;
        public MarkerPosition  markerPosition;
        public DialogBox       dialogBox;
        /// <summary>
        /// Chooses which event TutorialDismissal waits for before the step ends.
        /// </summary>
        public DismissalType   dismissalType;
        public TargetInfo      targetInfo;
        public bool            enableHints;
        public FinishTutorial  finishTutorial;
    }

    [System.Serializable]
    public class TargetInfo
    {
        public TargetElement targetElement;
        public Tile.Tiletype tileTypeToHighlight;
    }

    [System.Serializable]
    public class Trigger
    {
        public TriggerCondition triggerCondition;
        public int              triggerValue;
    }

    [System.Serializable]
    public class DialogBox
    {
        public bool              showDialogBox;
        public DialogBoxPosition dialogBoxPosition;
        public string            dialogBoxText;
        public bool              playDialogBoxIn;
    }
}

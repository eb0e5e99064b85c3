/*
 * Sets up the tutorial dialog box from a DialogBox entry. It hides the object when no box is
 * wanted. Otherwise it sets the text and, for the Top position, tweens the anchored Y to
 * endPositionY.
 */
using DG.Tweening;
using WELREREN;
using UnityEngine;

namespace TripleRoyale.Tutorial
{
    public class TutorialDialogBoxController:MonoBehaviour
    {
        [SerializeField] private WELRERENText dialogBoxText;
        [SerializeField] private float    endPositionY;
        [SerializeField] private float    moveInDuration;

        public void Initialise(DialogBox dialogBoxInfo)
        {
            gameObject.SetActive(dialogBoxInfo.showDialogBox);
            if (!dialogBoxInfo.showDialogBox) return;
            dialogBoxText.text = dialogBoxInfo.dialogBoxText;
            SetupPosition(dialogBoxInfo);
        }

        private void SetupPosition(DialogBox dialogBoxInfo)
        {
            switch (dialogBoxInfo.dialogBoxPosition)
            {
                case DialogBoxPosition.Top:
                    
                    if (!dialogBoxInfo.playDialogBoxIn)
                    {
                        // This overwrites the serialized duration, so later Initialise calls on
                        // this instance also snap into place instead of sliding.
                        moveInDuration = 0f;
                    }
                    gameObject.GetComponent<RectTransform>().DOAnchorPosY(endPositionY, moveInDuration);
                    break;
            }
        }
    }
}

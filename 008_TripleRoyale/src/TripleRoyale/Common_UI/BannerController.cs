/*
 * Forwards caller-given text to a serialized WELRERENText label and holds no state of its own.
 */
using DG.Tweening;
using TMPro;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Common_UI
{
    public class BannerController : MonoBehaviour
    {
        [SerializeField] private WELRERENText bannerText;

        public void SetBannerText(string newBannertext)
        {
            bannerText.SetText(newBannertext);
        }
    }
}

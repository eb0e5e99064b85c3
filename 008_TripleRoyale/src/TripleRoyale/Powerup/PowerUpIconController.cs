/*
 * Holds a serialized image reference and swaps its displayed sprite whenever Setup is called with
 * one.
 */
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Powerup
{
    public class PowerUpIconController : MonoBehaviour
    {
        #region Private Variables

        [SerializeField] private WELRERENImage image;
        #endregion
        
        public void Setup(Sprite sprite)
        {
            image.sprite = sprite;
        }
    }
}

/*
 * Runs the power-up unlock presentation. Initialize stores the power-up list and fills the icon
 * and labels, then callers play the in, unlock and outro sequences and can move the icon or hide
 * the holder. PlayPowerUpIn chains the shared intro into a second sequence chosen by how many
 * power-ups were given. Only after that second sequence ends does it show the label, start the
 * glow and call back. Initialize must run before PlayPowerUpIn, which reads the stored list.
 */
using System;
using System.Collections.Generic;
using Coffee.UIExtensions;
using DG.Tweening;
using WELREREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Powerup
{
    public class PowerUpUnlockViewHandler : MonoBehaviour
    {
        private List<PowerUpType> _powerUpsToSpawn;

        /// <summary>
        /// Argument 1 comes first, so count 3 with Undo reads "3 x Undo".
        /// </summary>
        private const string POWERUP_COUNT = "{1} x {0}";
        #region Serializefields
        
        [SerializeField] private List<Sprite> powerUpIconImages;
        
        [SerializeField] private Transform buttonTransform;
        
        [SerializeField] private WELRERENImage icon;

        [SerializeField] private WELRERENText countLabel;

        [SerializeField] private WELRERENText descriptionText;

        [SerializeField] private DoTweenAnimationSequencer powerUpIn;

        [SerializeField] private DoTweenAnimationSequencer powerUpOut;

        [SerializeField] private DoTweenAnimationSequencer powerUpUnlock;

        [SerializeField] private UIParticle particleGlow;

        [SerializeField] private DoTweenAnimationSequencer playPowerUpInOnOnePowerUp;

        [SerializeField] private DoTweenAnimationSequencer playAllPowerUpIn;

        [SerializeField] private DoTweenAnimationSequencer labelIn;

        [SerializeField] private DoTweenAnimationSequencer holderOutAnimation;
        #endregion
        
        /// <summary>
        /// Initialize the unlock view based on power up type
        /// </summary>
        /// <param name="powerUpsToSpawn">Power up type/list</param>
        /// <param name="count">Count of power ups</param>
        /// <param name="description">Power up description</param>
        public void Initialize(List<PowerUpType> powerUpsToSpawn, int count, string description)
        {
            _powerUpsToSpawn = powerUpsToSpawn;
            //if there is only one powerup, assign the icon
            if (_powerUpsToSpawn.Count == 1)
            {
                // Enum values are treated as one-based: a type whose value is 1 takes the first
                // sprite, so the sprite list must follow enum order.
                icon.sprite = powerUpIconImages[(int)powerUpsToSpawn[0] - 1];
            }

            string countString = "";
            //iterate through and build the string based on the powerups unlocked
            foreach (PowerUpType type in powerUpsToSpawn)
            {
                // Each type adds a line that starts with a newline, so count 2 with Undo and Wand
                // yields "\n2 x Undo\n2 x Wand", and the label begins with an empty line.
                countString += "\n" + string.Format(POWERUP_COUNT, count, type.ToString());
            }
            
            countLabel.text = countString;
            descriptionText.text = description;
        }

        /// <summary>
        /// Get duration of in animation
        /// </summary>
        public float GetPlayPowerUpInDuration()
        {
            return powerUpIn.GetTotalDuration();
        }

        /// <summary>
        /// Get duration of powerup unlock animation
        /// </summary>
        public float GetPowerUpUnlockDuration()
        {
            return powerUpUnlock.GetTotalDuration();
        }

        /// <summary>
        /// Play the unlock animation
        /// </summary>
        public void PlayPowerUpUnlock()
        {
            powerUpUnlock.Play();
        }

        /// <summary>
        /// Play the appropriate in animations
        /// </summary>
        public void PlayPowerUpIn(Action callback = null)
        {
            powerUpIn.onComplete.AddListener(() =>
            {
                // Only lists of one or three types get a follow-up sequence. Any other count plays
                // nothing further, so the label, glow and callback never happen.
                if (_powerUpsToSpawn.Count == 1)
                {
                    playPowerUpInOnOnePowerUp.onComplete.AddListener(() =>
                    {
                        labelIn.Play();
                        PlayGlow();
                        callback?.Invoke();
                    });
                    playPowerUpInOnOnePowerUp.Play();
                }
                else if (_powerUpsToSpawn.Count == 3)
                {
                    playAllPowerUpIn.onComplete.AddListener(() =>
                    {
                        labelIn.Play();
                        PlayGlow();
                        callback?.Invoke();
                    });
                    playAllPowerUpIn.Play();
                }
            });
            
            // Starts the shared intro; everything registered above runs only after it completes.
            powerUpIn.Play();
        }

        /// <summary>
        /// Play the glow effect
        /// </summary>
        private void PlayGlow()
        {
            particleGlow.Play();
        }

        /// <summary>
        /// Play the outro animation
        /// </summary>
        public void PlayOutroAnimation(Action callback = null)
        {
            // The callback runs when the outro sequence reports completion, not when Play returns.
            powerUpOut.onComplete.AddListener(()=> { callback?.Invoke(); });
            powerUpOut.Play();
        }

        public void PlayHolderOutAnimation()
        {
            holderOutAnimation.Play();
        }

        public void MoveIconTo(Vector3 pos)
        {
            // Tweens to the given world position over 0.6 seconds; DOMove returns at once without
            // waiting for the move to finish.
            buttonTransform.DOMove(pos, 0.6f);
        }
    }
}

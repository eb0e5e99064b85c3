using System;
using System.Collections;
using System.Collections.Generic;
using ObsaRio.DependencyManagement;
using WELREREN;
using static Signals.GameBoardSignals;
using SignalBus;
using TripleRoyale.Common_UI.ButtonController;
using UnityEngine;

namespace TripleRoyale.Powerup
{
    /// <summary>
    /// Shared base for power-up buttons: interactability gating, punch feedback, toasters and
    /// recovery when an ad does not report back after the app resumes.
    /// </summary>
    public abstract class PowerUpViewBase : MonoBehaviour, IDisposable
    {
        #region SerializeFields
        
        [SerializeField] public DoTweenAnimationSequencer punchScale;
        
        [SerializeField] public WELRERENImage lockBanner;

        [SerializeField] public ImageImageButtonController powerUpButtonController;

        [SerializeField] public WELRERENText unlockLevel;

        [SerializeField] public WELRERENImage adLabel;
        
        [SerializeField] public WELRERENText count;

        [SerializeField] public WELRERENImage inventoryHolder;

        [SerializeField] public Color noInternet;

        [SerializeField] public Color adsBackground;

        [SerializeField] public Color inventory;

        [SerializeField] public Color loading;

        [SerializeField] public Color labelColor;

        [SerializeField] public Color adLabelColor;

        [SerializeField] public Sprite lockSprite;

        [SerializeField] public Sprite noInternetSprite;

        [SerializeField] public Sprite loadingSprite;

        [SerializeField] protected Transform toasterHolder;
        #endregion

        #region Protected Variables

        [SerializeField] protected WELRERENImage icon;

        protected PowerUpToasterProvider powerUpToasterProvider;
        
        protected const string UNLOCK_LEVEL_FORMAT = "Level - {0}";

        protected const string AD_LABEL = "AD";

        protected bool IsAnimationOnGoing;

        #endregion

        #region Private Members

        //hashset containing all entities that don't allow the power
        //up to be interactable. If count==0, power up is interactable
        private HashSet<string> _powerUpInteractibilitySet;

        /// <summary>
        /// Set while a rewarded ad runs; cleared here after a resume if the ad flow has not cleared
        /// it.
        /// </summary>
        protected bool AdWatchInProgress;
        
        #endregion

        public abstract void OnClick();
        
        /// <summary>
        /// Return true if power up is unlocked
        /// </summary>
        public abstract bool IsPowerUpUnlocked();
        
        /// <summary>
        /// Returns true if this is the power up unlock level
        /// </summary>
        public abstract bool IsLevelPowerUpUnlockLevel();
        
        /// <summary>
        /// Tries to initialise the power up bar/view with given args
        /// </summary>
        public virtual void Initialise(params object[] args)
        {
            // Must run before HandlePowerUpInteractibility or CanPowerUpBeUsed, which both use
            // this set.
            _powerUpInteractibilitySet = new HashSet<string>();
            powerUpToasterProvider = DependencyProvider.GetInstanceAsSingle<PowerUpToasterProvider>();
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            // Only a resume (pauseStatus false) matters, and only while an ad is pending.
            if (!pauseStatus && AdWatchInProgress)
            {
                StartCoroutine(CheckAndEnableInteraction());
            }
        }

        private IEnumerator CheckAndEnableInteraction()
        {
            // Gives the ad result 1.5 seconds to clear the flag on its own before this forces it.
            yield return new WaitForSeconds(1.5f);
            if (AdWatchInProgress)
            {
                // Fires SignalOnAnimationsStartComplete(false) and clears the flag, so the view
                // does not keep waiting on an ad result that never arrived.
                DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>().Fire(new SignalOnAnimationsStartComplete(false));
                AdWatchInProgress = false;
            }
        }
        
        //Disposes the toaster provider used by the power up view
        public virtual void Dispose()
        {
            powerUpToasterProvider.Dispose();
        }

        /// <summary>
        /// Play punch scale animation for maximum one time at a time
        /// </summary>
        public void PlayPunchScale()
        {
            // Taps during a running punch do not restart it.
            if (!punchScale.IsPlaying())
            {
                punchScale.Play();
            }
        }

        /// <summary>
        /// Gets the power up sprite
        /// </summary>
        public Sprite GetPowerUpSprite()
        {
            return icon.sprite;
        }
        
        /// <summary>
        /// Can be used by anyone to control the interactibility of a power up
        /// </summary>
        /// <param name="id">String ID associated with the entity that hold back interactibility</param>
        /// <param name="interactable">Whether the entity wants the power up to be interactable or not</param>
        public void HandlePowerUpInteractibility(string id, bool interactable)
        {
            // Blocking is per id and repeat blocks by the same id collapse to one, so a single
            // unblock with that id lifts it; two different ids must each unblock.
            if (!interactable)
            {
                _powerUpInteractibilitySet.Add(id);
            }
            else
            {
                // Unblocking an id that never blocked has no effect.
                if (_powerUpInteractibilitySet.Contains(id))
                {
                    _powerUpInteractibilitySet.Remove(id);
                }
            }
        }

        /// <summary>
        /// Returns whether the power up can be used based on the setting of other
        /// entities holding this power up back
        /// </summary>
        protected bool CanPowerUpBeUsed()
        {
            // Usable only while no id is holding the power-up back.
            return (_powerUpInteractibilitySet.Count == 0);
        }
    }
}

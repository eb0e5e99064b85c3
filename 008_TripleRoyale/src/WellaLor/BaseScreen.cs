/*
 * Base for UI screens that PSScreenManager drives. Initialize lets the subclass set its view and
 * close tracking delegates, then shows the screen. Show plays the intro, fires view tracking,
 * reports completion to PSScreenManager and applies the bottom notch filler. CheckHide runs the
 * pre-hide hook, close tracking and Hide. Hide stops coroutines and, once the outro callback runs,
 * either deactivates the object and keeps it in memory or releases and destroys it, as
 * BaseScreenData.keepInMemory selects.
 */
using System;
using System.Collections.Generic;
using Coffee.UIEffects;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using WELREREN;
using UnityEngine;

namespace WellaLor
{
    [Serializable]
    public class BaseScreenData
    {
        public int screenId;
        /// <summary>
        /// Chooses the Hide path: true deactivates the object and keeps it through PSScreenManager,
        /// false releases the asset and destroys it.
        /// </summary>
        public bool keepInMemory;
        public bool excludeFromHistoryStack;
        public string sceneName;
        
        public BaseScreenData(int screenId, bool keepInMemory = false, bool excludeFromHistoryStack = false, string sceneName = "")
        {
            this.screenId = screenId;
            this.keepInMemory = keepInMemory;
            this.excludeFromHistoryStack = excludeFromHistoryStack;
            this.sceneName = sceneName;
        }
    }
    
    public abstract class BaseScreen : MonoBehaviour
    {
        public TrackDelegate ViewDelegate;
        public TrackDelegate CloseDelegate;
        private bool _isInitialized;
        
        [SerializeField] public WELRERENImage bottomNotchFiller;
        [SerializeField] public UIGradient bottomNotchFillerGradient;
        
        public abstract BaseScreenData ScreenData { get; }
        public List<object> ParametersOnInit;

        public abstract void SetViewTracking();
        public abstract void FireViewTracking();
        
        public abstract void SetCloseTracking();
        public abstract void FireCloseTracking();

        protected virtual void Start()
        {
        }

        /// <summary>
        /// The tracking setters run before Show because Show fires view tracking, which reads the
        /// delegates they set.
        /// </summary>
        public virtual BaseScreen Initialize(params object[] parameters)
        {
            _isInitialized = true;
            
            SetViewTracking();
            SetCloseTracking();
            Show();
            return this;
        }
        
        public virtual void Hide()
        {
            // Coroutines stop first; Unity's null check on gameObject then returns early when the
            // object is already destroyed.
            StopAllCoroutines();

            if (!gameObject)
                return;

            if (ScreenData != null && ScreenData.keepInMemory)
            {
                OutroAnimation(() =>
                {
                    gameObject.SetActive(false);
                    PSScreenManager.LoadPrefabToMemory(this);
                });
            }
            else
            {
                OutroAnimation(() =>
                {
                    DependencyProvider.GetInstanceAsSingle<IAssetProvider>().ReleaseAsset(gameObject);
                    Destroy(gameObject);
                });
            }
        }
        
        public virtual void PostShow()
        {
            PSScreenManager.ScreenShowComplete();
        }

        public virtual void DoBeforeHide()
        {
            
        }

        public virtual void IntroAnimation()
        {
        }

        /// <summary>
        /// The base intro without starting the screen's own intro again: a subclass hooks it to
        /// its intro tween's completion, as others call base.IntroAnimation(). It must not call
        /// the overridable IntroAnimation, which would restart that tween.
        /// </summary>
        public virtual void IntroAnimationWithOutStart()
        {
        }

        /// <summary>
        /// The base runs the callback at once, so Hide finishes within the same call; an override
        /// must call it at some point, or the screen is neither deactivated nor destroyed.
        /// </summary>
        public virtual void OutroAnimation(Action outroCallback)
        {
            outroCallback?.Invoke();
        }

        public virtual void Show()
        {
            IntroAnimation();
            FireViewTracking();
            PostShow();
            AdjustForNotch();
        }

        /// <summary>
        /// Applies the filler and, when one is set, its gradient; without a filler the screen
        /// manager is asked to clear it.
        /// </summary>
        public virtual void AdjustForNotch()
        {
            if (bottomNotchFiller != null)
            {
                PSScreenManager.RaiseFillNotchFillerInternal(bottomNotchFiller);
                if (bottomNotchFillerGradient != null)
                    PSScreenManager.RaiseFillNotchFillerInternalGradient(bottomNotchFillerGradient);
            }
            else
            {
                PSScreenManager.RaiseClearNotchFillerInternal();
            }
        }
        
        /// <summary>
        /// Acts only when the runtime type equals baseScreen exactly, so a subclass of that type
        /// does not match; this != null uses Unity's destroyed-object check.
        /// </summary>
        public virtual void CheckHide(Type baseScreen)
        {
            if (this != null && gameObject != null && GetType() == baseScreen)
            {
                DoBeforeHide();
                FireCloseTracking();
                Hide();
            }
        }
        
        /// <summary>
        /// Runs the same sequence without the type test; false means the component or its object
        /// was already destroyed.
        /// </summary>
        public virtual bool CheckHide()
        {
            if (this != null && gameObject != null)
            {
                DoBeforeHide();
                FireCloseTracking();
                Hide();
                return true;
            }

            return false;
        }

        //Using to trigger Onboarding
        public virtual void OnShowComplete()
        {
            
        }

        public virtual void HardwareBackButtonPressed()
        {
            
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using Core;
using Data.ConfigData;
using Data.ConfigData.BonusLevelsConfigData;
using DG.Tweening;
using TripleRoyale.Common.AnimationHelpers;
using TripleRoyale.Common.AnimationHelpers.BezierCurveMovement;
using TripleRoyale.DailyChallenge.Gameplay;
using TripleRoyale.GameBoard;
using UnityEngine;

namespace TripleRoyale.Popup.GameboardIntro
{
   using common_infra.Unity.UI.ScreenManager.Engine;
   using WellaLor;

   /// <summary>
   /// Start screen that introduces the objective of a bonus level
   /// </summary>
   public class GameBoardIntroPopup : PopupScreen
   {
      [SerializeField] private GameObject[] hiddenTiles;
      [SerializeField] private TweenAnimation popupIn;
      [SerializeField] private TweenAnimation popupOut;
      [SerializeField] private DoTweenAnimationSequencer timerIn;
      [SerializeField] private DoTweenAnimationSequencer tilesIn;
      [SerializeField] private DoTweenAnimationSequencer timerTilesInAnimation;
      
      [SerializeField] private Transform clock;
      [SerializeField] private TweenAnimation clockFade;
      [SerializeField] private PrefabFlyAnimator prefabFlyAnimator;
      [SerializeField] private Transform popupParent;
      
      
      
      private BonusLevelConfigData _bonusLevelConfigData;
      private GameplayScreen _gameplayScreen;

      /// <summary>
      /// Initialize the start screen
      /// </summary>
      /// <param name="parameters"> first parameter is <see cref="BonusLevelConfigData"/> and second is <see cref="GameplayScreen"/></param>
      /// <returns></returns>
      public override WellaLor.BaseScreen Initialize(params object[] parameters)
      {
         // Expects BonusLevelConfigData at index 0 and GameplayScreen at index 1; a wrong order
         // throws on cast.
         _bonusLevelConfigData = (BonusLevelConfigData)parameters[0];
         _gameplayScreen = (GameplayScreen)parameters[1];
         return base.Initialize(parameters);
      }
      
      
      
      /// <summary>
      /// Play the popup intro animation
      /// </summary>
      public override void IntroAnimation()
      {
         popupIn.onComplete.AddListener((() =>
         {
            // The objective animation starts only after the popup has fully appeared.
            TriggerIntroAnimation();
            base.IntroAnimation();
         }));
         
         
         popupIn.PlayTween();
      }

      /// <summary>
      /// Trigger the intro animation based on the level objective
      /// </summary>
      private void TriggerIntroAnimation()
      {
         // Objectives not listed here start no animation and the popup never hides itself.
         switch (_bonusLevelConfigData.LevelObjectiveParameter.LevelObjective)
         {
            case BonusLevelObjectives.Timed:
               timerIn.Play();
               StartCoroutine(PlayTimerAnimation());
               break;
            
            case BonusLevelObjectives.HiddenTiles:
               ShowLeavesOnTiles();
               StartCoroutine(PlayTilesIn());
               break;
            // Super hard levels reuse the tile pop animation without showing leaves.
            case BonusLevelObjectives.SuperHardLevels:
               StartCoroutine(PlayTilesIn());
               break;
            case BonusLevelObjectives.TimedHiddenTiles:
               ShowLeavesOnTiles();
               timerTilesInAnimation.Play();
               StartCoroutine(PlayTimerAnimation());
               break;
         }
      }

      /// <summary>
      /// Trigger the hidden tiles to pop and show the grid
      /// </summary>
      /// <returns></returns>
      private IEnumerator PlayTilesIn()
      {
         tilesIn.Play();
         // The 1.5 second hold lets the tile sequence play before the popup leaves.
         yield return new WaitForSeconds(1.5f);
         popupOut.PlayTween();
         // Waits out the popup's out tween so the hide happens after it finishes.
         yield return new WaitForSeconds(popupOut.duration);
         CheckHide();
      }

      /// <summary>
      /// PLay the timer animation playing tween in wait then play outro of the screen and play timer tween in timer place
      /// </summary>
      /// <returns></returns>
      private IEnumerator PlayTimerAnimation()
      {
         TimerViewHandler timerViewHandler = _gameplayScreen.GetTimerViewHandler();
            
         // The in-game timer animation is skipped because the flying clock stands in for it here.
         timerViewHandler.SkipAnimation();
            
         yield return new WaitForSeconds(1.5f);
         popupOut.PlayTween();
         // The clock is moved out of the popup so it stays visible while the popup animates out.
         clock.parent = popupParent;
         // The clock flies to the game timer and shrinks to 0.4 scale along a quadratic curve.
         prefabFlyAnimator.FlyPrefab(clock.transform.position, timerViewHandler.GetTimerTransform().position, Vector2.one,new Vector2(.4f,.4f), Vector3.one, Vector3.one, clock.transform, -2f, 3f, null,
            (() =>
            {
               // On arrival the clock fades out, the real timer fades in and punches, then the
               // popup hides.
               clockFade.PlayTween();
               timerViewHandler.FadeInTimer();
               timerViewHandler.DoPunchScale();
               CheckHide();
            }) ,BezierCurveMode.NormalQuadraticCurve );
         
         

      }

      /// <summary>
      /// Activate the gameobjectes on the hidden tiles
      /// </summary>
      private void ShowLeavesOnTiles()
      {
         foreach (var hiddenTile in hiddenTiles)
         {
            hiddenTile.gameObject.SetActive(true);
         }
      }



      public override void HardwareBackButtonPressed()
      {
      }

      public override void SetViewTracking()
      {
      }

      public override void SetCloseTracking()
      {
      }
   }
}

/*
 * Drives one week's page of seven day stickers in the daily challenge sticker book. Initialize and
 * ResetData pass the latest week and day to every sticker. UpdatePageData redraws the page for the
 * week being shown: it clears highlights and button images, sets the day label, highlights the day
 * to play, sets button images for missed days, then reveals or hides each sticker by whether its
 * day is won. The zoom methods log tracking events and forward to the sticker at a 1-based day
 * index.
 */
using System;
using System.Collections.Generic;
using Core;
using DG.Tweening;
using Managers;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using WELREREN;
using TMPro;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyChallenge.StickerPage.Sticker;
using UnityEngine;

namespace TripleRoyale.DailyChallenge.StickerPage
{
   public class ActiveStickerPageHandler : BaseStickerTypePageHandler
   {
      /// <summary>
      /// Filled with the latest day number, so day 4 shows as "Day 4/7".
      /// </summary>
      private string DAY_TEXT_FORMAT = "Day {0}/7";
      
      /// <summary>
      /// Indexed by day minus one; the seven-day loops assume at least seven entries.
      /// </summary>
      [SerializeField] private List<StickerController> stickerList;
      [SerializeField] private WELRERENText             dayText;

      private int  _latestWeek;
      private int  _latestLevelNum;
      /// <summary>
      /// The week this page draws; Initialize sets it to the latest week and UpdatePageData to the
      /// week requested.
      /// </summary>
      private int  _currentWeek;
      private LevelManager _levelManager;

      public override void Initialize(int latestWeek, int latestLevelNum)
      {
         _latestWeek = latestWeek;
         _latestLevelNum = latestLevelNum;
         _currentWeek = _latestWeek;
         _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();

         for (int i = 1; i <= 7; i++)
         {
            // Each sticker gets its 1-based day number and this handler, so it can call back into
            // the zoom methods.
            stickerList[i-1].Initialize(i, _latestWeek, _latestLevelNum, this);
         }
      }

      public override void ResetData(int latestWeek, int latestLevelNum)
      {
         _latestWeek = latestWeek;
         _latestLevelNum = latestLevelNum;

         for (int i = 1; i <= 7; i++)
         {
            // Unlike Initialize, this leaves _currentWeek as it was.
            stickerList[i-1].ResetData(_latestWeek, _latestLevelNum);
         }
      }

      public override void UpdatePageData(int currentWeek)
      {
         _currentWeek = currentWeek;
         // Clearing comes first because the steps below only switch highlights and button images
         // on for some days, so state left from the previous week shown would otherwise remain.
         ResetPageData();
         UpdateWeekDayText(_currentWeek);
         UpdateActiveSticker(_currentWeek);
         UpdatePlayButton(_currentWeek);
         //Reveal stickers
         for (int i = 1; i <= 7; i++)
         {
            // Win state is read for the week shown, so paging to another week reveals that week's
            // stickers.
            if(_levelManager.IsLevelWon(_currentWeek, i))
            {
               stickerList[i-1].RevealSticker();
            }
            else
            {
               stickerList[i-1].HideSticker();
            }

            stickerList[i-1].RefreshButtonUI();
         }
      }

      public void StickerEnterZoomedView(int level, bool isReveal = false)
      {
         Track.TrackCounter("dialog",_levelManager.GetLatestGroup().ToString() ?? "",
            _levelManager.GetLatestLevel().ToString() ?? "",
            "sticker_collected","view",TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetLatestWeekAndLevelForDailyChallenge());
         // Zoom state uses the level manager's current group rather than _currentWeek, with level
         // as a 1-based day.
         stickerList[level-1].EnterZoomedMode(_levelManager.IsLevelWon(_levelManager.GetCurrentGroup(), level), isReveal);
      }

      public void StickerExitZoomedView(int level, bool isReveal = false)
      {
         // Closing logs both a continue event and a close event before the sticker leaves zoom.
         Track.TrackCounter("dialog",_levelManager.GetLatestGroup().ToString() ?? "",
            _levelManager.GetLatestLevel().ToString() ?? "",
            "sticker_collected",Constants.TRACK_CONTINUE,TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetLatestWeekAndLevelForDailyChallenge());
         Track.TrackCounter("dialog",_levelManager.GetLatestGroup().ToString() ?? "",
            _levelManager.GetLatestLevel().ToString() ?? "",
            "sticker_collected","close",TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetLatestWeekAndLevelForDailyChallenge());
         stickerList[level-1].ExitZoomedMode(isReveal);
      }

      private void ResetPageData()
      {
         //Clear focus
         for (int i = 0; i < stickerList.Count; i++)
         {
            stickerList[i].DisableStickerHighlight();
            stickerList[i].DisableButtonImage();
         }
      }

      private void UpdatePlayButton(int currentWeek)
      {
         bool isTodayCompleted = _levelManager.GetIsTodaysDailyChallengeCompleted();
         // Only the latest and past weeks change buttons here; a later week keeps the cleared
         // state from ResetPageData.
         if (currentWeek == _latestWeek)
         {
            // current week content latest  && has played todays daily challenge
            for (int i = _latestLevelNum - 1; i > 0; i--)
            {
               // The loop walks the days before the latest day down to day 1: with latest day 4 it
               // visits 3, 2 and 1. A missed day gets the button image only once today's challenge
               // is done.
               if (!_levelManager.IsLevelWon(currentWeek, i) && isTodayCompleted)
               {
                  //Free play more -- G - G
                  stickerList[i - 1].EnableButtonImage();
               }
               else
               {
                  //Enable only ad play -- G - Ad
                  stickerList[i - 1].DisableButtonImage();
               }
            }
         }
         else if (currentWeek < _latestWeek)
         {
            //Daily challenge in previous week and still not won -- Enable ad           
            //Only ad play --- Ad - Ad
            for (int i = 1; i <= 7; i++)
            {
               // In a past week every day, won or not, has its button image turned off.
               stickerList[i - 1].DisableButtonImage();
            }
         }
      }

      private void UpdateWeekDayText(int currentWeek)
      {
         // The day label appears only on the latest week's page.
         if (_latestWeek == currentWeek)
         {
            dayText.gameObject.SetActive(true);
            dayText.SetText(String.Format(DAY_TEXT_FORMAT, _latestLevelNum), true);
         }
         else
         {
            dayText.gameObject.SetActive(false);
         }
      }

      private void UpdateActiveSticker(int currentWeek)
      {
         if (currentWeek == _latestWeek)
         {
            // If the latest day is still unwon it gets the active highlight; once it is won, each
            // earlier unwon day gets the ad highlight instead.
            if(!_levelManager.IsLevelWon(currentWeek, _latestLevelNum))
            {
               stickerList[_latestLevelNum-1].EnableStickerActiveHighlight();
            }
            else
            {
               for(int i = _latestLevelNum - 1; i > 0; i--)
               {
                  if(!_levelManager.IsLevelWon(currentWeek, i))
                  {
                     stickerList[i-1].EnableStickerAdHighlight();
                  }
               }
            }
         }
      }

      /// <summary>
      /// Called once on the destroy of StickerMapScreen
      /// </summary>
      public override void Dispose()
      {
         foreach (var c in stickerList)
         {
            c.Dispose();
         }
      }
      
      /// <summary>
      /// Refreshes only the button UI, leaving reveal and highlight state as it is.
      /// </summary>
      public override void RefreshPageUI()
      {
         for (int i = 1; i <= 7; i++)
         {
            stickerList[i-1].RefreshButtonUI();
         }
      }

      public int GetCurrentWeek()
      {
        return _currentWeek;
      }

      /// <summary>
      /// Update sticker interaction
      /// </summary>
      /// <param name="isInteractable"></param>
      public void SetStickerInteraction(bool isInteractable)
      {
         foreach (StickerController stickerController in stickerList)
         {
            stickerController.SetInteraction(isInteractable);
         }
      }
   }
}

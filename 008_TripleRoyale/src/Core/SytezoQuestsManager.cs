/*
 * Wraps a SytezoQuestsHandler, built in the constructor from four parameter objects, and forwards
 * quest calls to it. Initialize runs once: it registers OnAppPause with GameEvents and initializes
 * the handler, and GameManager calls it only for logged-in users. Pause and resume events become
 * the handler's paused and resumed calls. The other public methods pass their arguments straight
 * through without checking whether Initialize has run.
 */
using System;
using System.Collections.Generic;
using common_infra.Unity.Sytezo;
using Core.Tests;

namespace Core
{
    public class SytezoQuestsManager : IDisposable
    {
        private SytezoQuestsHandler _handler;
        /// <summary>
        /// Guards Initialize, so a second call neither registers the pause handler again nor
        /// re-initializes the handler.
        /// </summary>
        private bool _initialized;
        
        public SytezoQuestsManager()
        {
            _initialized = false;
            _handler = new SytezoQuestsHandler(new TestQuestsInitParams(), new TestQuestsGameStateParams(), new TestQuestGameProgressParams(), new TestQuestsCallbacks());
        }

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            // Set before registering and initializing, so a call that re-enters during
            // _handler.Initialize returns early.
            _initialized = true;
            GameEvents.RegisterForApplicationPause(OnAppPause);
            _handler.Initialize();
        }

        public void ShowQuestCenter()
        {
            _handler.ShowQuestCenter();
        }

        /// <summary>
        /// true maps to OnAppPausedUnityThread and false to OnAppResumedUnityThread; both receive
        /// null.
        /// </summary>
        private void OnAppPause(bool pause)
        {
            if (pause)
            {
                _handler.OnAppPausedUnityThread(null);
                return;
            }
            _handler.OnAppResumedUnityThread(null);
        }
        
        public void ShareDataBetweenGames()
        {
            _handler.ShareDataBetweenGames();
        }

        public void GettingSharedData()
        {
                _handler.GettingSharedData();
        }

         public void GetQuestList()
            {
                _handler.GetQuestList();
            }
            
        public void UpdateQuestStatusCounts()
        {
                _handler.UpdateQuestStatusCounts();
        }
            
        /// <summary>
        /// These three overloads differ only in the optional conditional progress, passed as an int
        /// or a string to the matching handler overload.
        /// </summary>
        public void IncrementActionForQuestType(string questType)
        {
                _handler.IncrementActionForQuestType(questType);
        }
            
        public void IncrementActionForQuestType(string questType, int conditionalProgress)
        {
                _handler.IncrementActionForQuestType(questType, conditionalProgress);
        }
            
        public void IncrementActionForQuestType(string questType, string conditionalProgress)
        {
                _handler.IncrementActionForQuestType(questType, conditionalProgress);
        }
            
        public void ClaimQuests(List<string> questIds)
        {
                _handler.ClaimQuests(questIds);
        }
            
        public void ClickQuest(string questId)
        {
                _handler.ClickQuest(questId);
        }

        public void ViewQuestCenter()
        {
            
        }

        public void ViewQuests(List<string> questIds, string source)
        {
            
        }

        public void Dispose()
        {
            
        }
    }
}

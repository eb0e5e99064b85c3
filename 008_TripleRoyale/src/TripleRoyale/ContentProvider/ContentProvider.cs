/*
 * Chooses which content set the game uses. It takes the chosen variant of the content experiment
 * as an index into a runtime integer list and stores the value found there as the current content
 * id in the game state manager. If the index is out of range or the value is out of range, it
 * falls back to id 0 and logs an error.
 */
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.ContentProvider
{
    public class ContentProvider
    {
        private const string EXP_NAME = "content_exp";
        private const string RUNTIME_NAME = "ce";
        private const string DEFAULT_RUNTIME_VAL = "0:1:0";

        private GameStateManager _gameStateManager;
        
        public ContentProvider()
        {
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
        }

        public void CheckForContentChange()
        {
            var expVariant = ExperimentWrapper.Instance.GetChosenVariant(EXP_NAME);
            List<int> runtimeVals = RuntimeWrapper.GetRuntimeAsList<int>(RUNTIME_NAME, DEFAULT_RUNTIME_VAL);
            int contentId = 0;
            // Only ids 0 to 2 are accepted. A variant at or beyond the list length, or a stored
            // value outside that range, leaves contentId at 0.
            if (expVariant < runtimeVals.Count && runtimeVals[expVariant] >= 0 && runtimeVals[expVariant] < 3)
            {
                contentId = runtimeVals[expVariant];
            }
            else
            {
                Debug.LogError("Variant number not found in runtimes. Please check your runtime ce and experiment content_exp");
            }

            _gameStateManager.SetCurrentContentId(contentId);
        }
    }
}

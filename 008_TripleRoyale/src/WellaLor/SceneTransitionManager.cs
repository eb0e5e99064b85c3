/*
 * Loads a named scene in single mode through the asset provider, tracks which scene is current,
 * and runs the caller's success or failure callback when the load ends.
 */
using System;
using ObsaRio.AssetManagement;
using UnityEngine.SceneManagement;

namespace WellaLor
{
    public class SceneTransitionManager
    {
        private readonly IAssetProvider _assetProvider;
        private string _currentScene;
        private string _nextScene;

        private Action _success = null;
        private Action _failure = null;
        
        public SceneTransitionManager(IAssetProvider assetProvider)
        {
            _assetProvider = assetProvider;
        }

        /// <summary>
        /// Returns false without loading or storing callbacks when the scene is already current or
        /// is named "Any"; otherwise the callbacks go into fields, so a second request made before
        /// the first finishes replaces them.
        /// </summary>
        public bool CheckAndTriggerSceneTransition(string nextScene, Action success = null, Action failure = null)
        {
            if (nextScene == _currentScene || nextScene == "Any")
                return false;

            _nextScene = nextScene;
            _success = success;
            _failure = failure;
            
            TriggerSceneTransition();
            return true;
        }
        
        private void TriggerSceneTransition()
        {
            LoadSceneInfo loadSceneInfo = new LoadSceneInfo(LoadSceneMode.Single, null, true, 100);
            _assetProvider.LoadSceneAsync(_nextScene, loadSceneInfo, OnSceneChangeSuccess, OnSceneChangeFailure);
        }

        private void OnSceneChangeFailure(Exception e)
        {
            _failure?.Invoke();
        }

        /// <summary>
        /// Only a successful load moves _nextScene into _currentScene; after a failure the current
        /// scene is unchanged.
        /// </summary>
        private void OnSceneChangeSuccess(int code)
        {
            _currentScene = _nextScene;
            _nextScene = string.Empty;
            _success?.Invoke();
        }

        private void OnSceneUnloadFailure(Exception e)
        {
            UnityEngine.Debug.LogError("Scene unload failure:" + e.Message);
        }
    }
}

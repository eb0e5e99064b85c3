/*
 * Scene-side companion to the LLP screen. It adds the shared UI camera to the scene camera's URP
 * camera stack, and hands its background setup, loading and disposal to a GameBackgroundManager.
 * It also exposes the transform that scene content is parented under.
 */
using System;
using Core;
using TripleRoyale.Common;
using TripleRoyale.LLPScene;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TripleRoyale.LLPScene
{
    public class LLPSceneManager : MonoBehaviour, IDisposable
    {
        [SerializeField] private Transform holder;
        [SerializeField] private Camera sceneCamera;

        [SerializeField] public GameBackgroundManager gameBackgroundManager;
        
        
        private LLPScreenAssetProvider _llpScreenAssetProvider;


        private void Start()
        {
            // Done in Start, so the UI camera is appended to this scene camera's stack once, when
            // the object starts.
            sceneCamera.GetUniversalAdditionalCameraData().cameraStack.Add(PSScreenManager.UICamera);
        }

        public void Initialize()
        {
            gameBackgroundManager.Initialise();
        }

        public void LoadBackground(int overRideIndex, Action callBack = null)
        {
            // overRideIndex is passed on unchanged, together with a fixed false.
            gameBackgroundManager.LoadBackground(overRideIndex, false, callBack);
        }
        

        public Transform GetSceneHolderTransform()
        {
            return holder;
        }

        public void Dispose()
        {
            gameBackgroundManager.Dispose();
        }
    }
}

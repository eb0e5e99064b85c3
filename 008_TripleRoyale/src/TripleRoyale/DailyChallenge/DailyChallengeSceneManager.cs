/*
 * At startup, adds the shared UI camera to this scene camera's URP camera stack so the UI renders
 * over the daily challenge scene.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace TripleRoyale.DailyChallenge
{
    public class DailyChallengeSceneManager : MonoBehaviour
    {
        [SerializeField] private Camera sceneCamera;
        void Start()
        {
            sceneCamera.GetUniversalAdditionalCameraData().cameraStack.Add(PSScreenManager.UICamera);
        }
    }
}

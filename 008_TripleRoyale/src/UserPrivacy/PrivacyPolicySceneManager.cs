/*
 * On Start, adds the shared UI camera from PSScreenManager to this scene camera's URP camera
 * stack, so the UI renders over the privacy scene.
 */
using WellaLor;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace UserPrivacy
{
    public class PrivacyPolicySceneManager : MonoBehaviour
    {
        [SerializeField] private Camera sceneCamera;
        
        private void Start()
        {
            var cameraData = sceneCamera.GetUniversalAdditionalCameraData();
            cameraData.cameraStack.Add(PSScreenManager.UICamera);
        }
    }
}

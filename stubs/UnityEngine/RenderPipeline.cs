// Stand-in for the Unity engine: render-pipeline components (UnityEngine.Rendering.SortingGroup, URP's
// camera data in UnityEngine.Rendering.Universal) and Light. Nothing is rendered; components hold values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Sorts a group of renderers together.</summary>
    public class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";

        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>URP's per-camera data; lives as a component on the camera's GameObject.</summary>
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        /// <summary>Overlay cameras drawn after this one.</summary>
        public List<Camera> cameraStack { get; } = new List<Camera>();
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's UniversalAdditionalCameraData, added to its GameObject on first use.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            if (data == null) data = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            return data;
        }
    }
}

using System;
using UnityEngine;

namespace TripleRoyale.Reponsive
{
    /// <summary>
    /// Sits on the game scene camera and fits its orthographic view to the device. The camera's
    /// own size is the design size for the reference resolution; screens narrower than the
    /// reference get a taller view so the full design width stays visible, wider screens keep the
    /// design height.
    /// </summary>
    public class CameraViewPortHandler : MonoBehaviour, IDisposable
    {
        [SerializeField] private Vector2 referenceResolution = new Vector2(1080f, 1920f);

        private Camera _camera;
        private float _designOrthographicSize;
        private bool _isDesignSizeSaved;

        public void ComputeResolution()
        {
            if (_camera == null)
            {
                _camera = GetComponent<Camera>();
            }

            if (_camera == null)
            {
                Debug.LogError($"[CameraViewPortHandler] No camera on {gameObject.name}");
                return;
            }

            // The design size is read once, so computing again does not grow the view each time.
            if (!_isDesignSizeSaved)
            {
                _designOrthographicSize = _camera.orthographicSize;
                _isDesignSizeSaved = true;
            }

            float referenceAspect = referenceResolution.x / referenceResolution.y;
            float currentAspect = _camera.aspect;

            // Example: a 9:19.5 phone against a 9:16 reference gets a view 19.5/16 times taller.
            _camera.orthographicSize = currentAspect < referenceAspect
                ? _designOrthographicSize * referenceAspect / currentAspect
                : _designOrthographicSize;
        }

        /// <summary>
        /// Puts the camera back to its design size.
        /// </summary>
        public void Dispose()
        {
            if (_isDesignSizeSaved && _camera != null)
            {
                _camera.orthographicSize = _designOrthographicSize;
            }

            _isDesignSizeSaved = false;
        }
    }
}

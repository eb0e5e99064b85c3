// Stand-in for the Unity engine: RectTransformUtility, screen points to a RectTransform's local plane.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// Casts the screen point onto the rectangle's plane and gives the hit in its local space. With no
        /// camera (a Screen Space Overlay canvas) screen pixels are world units and the ray runs along +z; with
        /// a camera the ray starts at Camera.ScreenToWorldPoint (orthographic) and runs along the camera's
        /// forward. False when the ray is parallel to the plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin;
            Vector3 direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
                direction = cam.transform.forward;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float denominator = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            Vector3 local = rect.InverseTransformPoint(origin + direction * distance);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}

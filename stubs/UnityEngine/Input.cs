// Stand-in for the Unity engine: Input (the legacy input manager). There is no input device here, so no
// key or mouse button is ever reported pressed, and a touch only when a test feeds one (FeedTouches).
namespace UnityEngine
{
    public static class Input
    {
        private static Touch[] _touches = new Touch[0];

        public static Touch[] touches => _touches;

        public static int touchCount => _touches.Length;

        /// <summary>Stand-in only: the touches reported from now on, as a device would (none: every finger lifted).</summary>
        public static void FeedTouches(params Touch[] fed) => _touches = fed;

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool anyKey => false;

        public static Vector3 mousePosition => Vector3.zero;

        public static bool GetKey(KeyCode key) => false;

        public static bool GetKeyDown(KeyCode key) => false;

        public static bool GetMouseButton(int button) => false;

        public static bool GetMouseButtonDown(int button) => false;

        public static bool GetMouseButtonUp(int button) => false;
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    /// <summary>The phases the game tests for and Moved (a fed swipe's middle), with Unity's values.</summary>
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Ended = 3
    }

    /// <summary>The keys the game uses, with Unity's values; None is a serialized field's default.</summary>
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Z = 122,
        LeftControl = 306,
        LeftCommand = 310
    }
}

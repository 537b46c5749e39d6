// Stand-in for the Unity engine's Input: touches, mouse and keys are set by StandIn (the player's finger);
// a key "Down" holds for the frame after the press (until ResetInputAxes).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static Touch[] touchList = new Touch[0];
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static bool mouseHeld;

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return touchList.Length; } }
        public static DeviceOrientation deviceOrientation { get { return Screen.width > Screen.height ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait; } }

        public static Touch GetTouch(int index) { return touchList[index]; }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }

        // Keys read as not pressed down for the rest of the frame.
        public static void ResetInputAxes() { down.Clear(); }

        internal static void SetMouse(Vector3 position, bool pressed)
        {
            mousePosition = position;
            mouseHeld = pressed;
        }

        internal static void SetTouches(Touch[] touches) { touchList = touches ?? new Touch[0]; }

        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }

        internal static void EndFrame()
        {
            down.Clear();
        }

        internal static void ResetForStandIn()
        {
            EndFrame();
            held.Clear();
            touchList = new Touch[0];
            mousePosition = Vector3.zero;
            mouseHeld = false;
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

    public enum KeyCode { None = 0, Escape = 27 }
}

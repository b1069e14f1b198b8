// Stand-in for UnityEngine.Input (the Unity engine's input devices): no devices here, so every key is up but for a
// key held down for one frame by EngineLoop.PressKey (the Player's `key` command); mouse buttons are up, there are
// no touches, no mouse and no typed text; settings keep their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }

        public static bool anyKeyDown { get { return keysDown.Count > 0; } }
        public static string inputString { get { return string.Empty; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static bool mousePresent { get { return false; } }
        public static bool multiTouchEnabled { get; set; }
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds: there are no touches.");
        }

        static Input() { multiTouchEnabled = true; }
    }
}

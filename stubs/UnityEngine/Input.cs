// Stand-in for the Unity engine's Input: keyboard, mouse and the default virtual buttons and axes, fed by the host (the Player) in place of devices.
// A key pressed during a frame reads as down (and held) for that frame, one released as up; FrameRunner clears the down/up state at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly object sync = new object();

        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        private static readonly HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();

        private static readonly HashSet<KeyCode> upThisFrame = new HashSet<KeyCode>();

        private static Vector3 position;

        private static Vector2 scrollDelta;

        // The default input manager's buttons and the keys that drive them.
        private static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
        {
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space, KeyCode.JoystickButton0 } },
            { "Cancel", new[] { KeyCode.Escape, KeyCode.JoystickButton1 } },
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
            { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2 } },
            { "Jump", new[] { KeyCode.Space } }
        };

        // A desktop player always has a mouse and no touch screen.
        public static bool mousePresent => true;

        public static int touchCount => 0;

        public static Vector3 mousePosition
        {
            get
            {
                lock (sync)
                {
                    return position;
                }
            }
        }

        public static Vector2 mouseScrollDelta
        {
            get
            {
                lock (sync)
                {
                    return scrollDelta;
                }
            }
        }

        public static bool GetKey(KeyCode key)
        {
            lock (sync)
            {
                return held.Contains(key) || downThisFrame.Contains(key);
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (sync)
            {
                return downThisFrame.Contains(key);
            }
        }

        public static bool GetButtonDown(string buttonName)
        {
            return Array.Exists(ButtonKeys(buttonName), GetKeyDown);
        }

        // The default axes, unsmoothed: -1, 0 or 1 from the arrow and WASD keys; the wheel's movement this frame.
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    return Direction(KeyCode.RightArrow, KeyCode.D) - Direction(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical":
                    return Direction(KeyCode.UpArrow, KeyCode.W) - Direction(KeyCode.DownArrow, KeyCode.S);
                case "Mouse ScrollWheel":
                    return mouseScrollDelta.y;
                default:
                    throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        // Host side: a key (or mouse button, KeyCode.Mouse0...) goes down; it reads as down in the next frame and held until released.
        public static void PressKey(KeyCode key)
        {
            lock (sync)
            {
                if (held.Add(key))
                {
                    downThisFrame.Add(key);
                }
            }
        }

        // Host side: a held key goes up; it reads as up in the next frame.
        public static void ReleaseKey(KeyCode key)
        {
            lock (sync)
            {
                if (held.Remove(key))
                {
                    upThisFrame.Add(key);
                }
            }
        }

        // Host side: the pointer moves to a position in screen pixels (origin bottom left).
        public static void MoveMouse(Vector3 screenPosition)
        {
            lock (sync)
            {
                position = screenPosition;
            }
        }

        // Host side: the wheel turns; it reads as this frame's scroll delta.
        public static void TurnWheel(Vector2 delta)
        {
            lock (sync)
            {
                scrollDelta += delta;
            }
        }

        // Called by FrameRunner at the end of each frame: what went down or up, and the wheel's turn, belong to that frame only.
        internal static void EndFrame()
        {
            lock (sync)
            {
                downThisFrame.Clear();
                upThisFrame.Clear();
                scrollDelta = Vector2.zero;
            }
        }

        private static KeyCode[] ButtonKeys(string buttonName)
        {
            if (!buttons.TryGetValue(buttonName, out KeyCode[] keys))
            {
                throw new ArgumentException("Input Button " + buttonName + " is not setup.");
            }
            return keys;
        }

        private static float Direction(KeyCode arrow, KeyCode letter)
        {
            return GetKey(arrow) || GetKey(letter) ? 1f : 0f;
        }
    }
}

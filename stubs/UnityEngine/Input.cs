// Stand-in for Unity's UnityEngine.Input: reads a key, text and mouse state that the player or a test sets.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> m_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> m_Down = new HashSet<KeyCode>();
        static readonly List<KeyCode> m_Pressed = new List<KeyCode>();
        static Vector3 m_PrevMouse;
        static bool m_Reset;

        public static Vector3 mousePosition { get; private set; }
        public static string inputString { get; private set; } = string.Empty;
        public static bool anyKeyDown { get { return !m_Reset && m_Down.Count > 0; } }

        public static bool GetKey(KeyCode Key) { return !m_Reset && m_Held.Contains(Key); }
        public static bool GetKeyDown(KeyCode Key) { return !m_Reset && m_Down.Contains(Key); }
        public static bool GetMouseButtonDown(int Button) { return GetKeyDown(KeyCode.Mouse0 + Button); }
        internal static List<KeyCode> KeysDown() { return m_Reset ? new List<KeyCode>() : m_Down.Where(K => K < KeyCode.Mouse0).ToList(); }

        // Axes of the default input manager: the mouse moves with Unity's sensitivity 0.1 a pixel; no joystick is
        // connected, so joystick axes (and unknown names) read 0.
        public static float GetAxisRaw(string AxisName)
        {
            if (m_Reset)
                return 0f;
            if (AxisName == "Mouse X")
                return (mousePosition.x - m_PrevMouse.x) * 0.1f;
            if (AxisName == "Mouse Y")
                return (mousePosition.y - m_PrevMouse.y) * 0.1f;
            return 0f;
        }

        public static string[] GetJoystickNames() { return new string[0]; }

        // Every key and axis reads as released for the rest of the frame.
        public static void ResetInputAxes() { m_Reset = true; }

        // Host API (player and tests).
        public static void PressKey(KeyCode Key)
        {
            SetKey(Key, true);
            m_Pressed.Add(Key);
        }

        public static void SetKey(KeyCode Key, bool Down)
        {
            if (Down && m_Held.Add(Key))
                m_Down.Add(Key);
            else if (!Down)
                m_Held.Remove(Key);
        }

        public static void SetInputString(string Text) { inputString = Text ?? string.Empty; }

        // Y counts from the bottom of the screen, as in Unity.
        public static void SetMouse(float X, float Y, bool Click)
        {
            mousePosition = new Vector3(X, Y, 0f);
            if (Click)
                PressKey(KeyCode.Mouse0);
        }

        public static void EndFrame()
        {
            m_Down.Clear();
            foreach (KeyCode Key in m_Pressed)
                SetKey(Key, false);
            m_Pressed.Clear();
            inputString = string.Empty;
            m_PrevMouse = mousePosition;
            m_Reset = false;
        }
    }
}

// Stand-in of the Unity engine for headless runs: Input and KeyCode. Keys, mouse buttons and the wheel act for the frame the host gives them; the mouse stays where it is put.
namespace UnityEngine
{
    public static class Input
    {
        // Settable so a host or test can place the mouse; starts at the origin.
        public static Vector3 mousePosition { get; set; }

        // The wheel turned during the coming frame (EngineHost.Scroll), zero after it.
        internal static Vector2 scroll;
        public static Vector2 mouseScrollDelta => scroll;

        // Keys pressed for the coming frame (EngineHost.PressKey), released after it.
        internal static readonly System.Collections.Generic.HashSet<KeyCode> pressed = new System.Collections.Generic.HashSet<KeyCode>();

        // Keys held down (EngineHost.HoldKey) until released.
        internal static readonly System.Collections.Generic.HashSet<KeyCode> held = new System.Collections.Generic.HashSet<KeyCode>();

        public static bool anyKeyDown => pressed.Count > 0;

        public static bool GetKey(KeyCode key) => pressed.Contains(key) || held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        // Mouse buttons held (EngineHost.HoldMouseButton) until released, and those going down or up in the coming frame.
        internal static readonly System.Collections.Generic.HashSet<int> buttonsHeld = new System.Collections.Generic.HashSet<int>();
        internal static readonly System.Collections.Generic.HashSet<int> buttonsDown = new System.Collections.Generic.HashSet<int>();
        internal static readonly System.Collections.Generic.HashSet<int> buttonsUp = new System.Collections.Generic.HashSet<int>();

        // Where the mouse was when the frame began; the mouse axes give its move since.
        internal static Vector3 lastMousePosition;

        public static bool GetMouseButton(int button) => buttonsHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);

        // Without smoothing, as the raw axes.
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        // The default input manager's axes: arrows and WASD, and the mouse's move and wheel at their sensitivity of 0.1.
        public static float GetAxisRaw(string axisName)
        {
            if (axisName == "Horizontal") return Axis(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
            if (axisName == "Vertical") return Axis(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
            if (axisName == "Mouse X") return (mousePosition.x - lastMousePosition.x) * 0.1f;
            if (axisName == "Mouse Y") return (mousePosition.y - lastMousePosition.y) * 0.1f;
            if (axisName == "Mouse ScrollWheel") return scroll.y * 0.1f;
            return 0f;
        }

        static float Axis(KeyCode positive, KeyCode altPositive, KeyCode negative, KeyCode altNegative)
            => (GetKey(positive) || GetKey(altPositive) ? 1f : 0f) - (GetKey(negative) || GetKey(altNegative) ? 1f : 0f);
    }

    // Unity's numeric values.
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        A = 97,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        H = 104,
        L = 108,
        M = 109,
        P = 112,
        Q = 113,
        S = 115,
        T = 116,
        U = 117,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F5 = 286,
        F9 = 290,
    }
}

// Stand-in of the Unity engine for headless runs: Input and KeyCode. Nothing is pressed but the keys the host presses (EngineHost.PressKey, down for one frame); the mouse stays where it is put.
namespace UnityEngine
{
    public static class Input
    {
        // Settable so a host or test can place the mouse; starts at the origin.
        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta => Vector2.zero;

        // Keys pressed for the next frame; released when it ends.
        internal static readonly System.Collections.Generic.HashSet<KeyCode> pressed = new System.Collections.Generic.HashSet<KeyCode>();

        public static bool anyKeyDown => pressed.Count > 0;

        public static bool GetKey(KeyCode key) => pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;

        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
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
        E = 101,
        F = 102,
        H = 104,
        L = 108,
        M = 109,
        P = 112,
        Q = 113,
        T = 116,
        U = 117,
        F5 = 286,
        F9 = 290,
    }
}

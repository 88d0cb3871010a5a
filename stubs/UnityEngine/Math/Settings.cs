// Stand-in of the Unity engine for headless runs: Screen, Resolution, Cursor, QualitySettings, RenderSettings, SystemLanguage, LayerMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    // A 1920x1080 display at 60 Hz. SetResolution changes the window size and mode.
    public static class Screen
    {
        private static readonly Resolution desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get; private set; } = desktop.width;
        public static int height { get; private set; } = desktop.height;
        public static bool fullScreen { get; set; } = true;
        private static int refreshRate = desktop.refreshRate;

        // Fullscreen: the mode set last; windowed: the desktop's.
        public static Resolution currentResolution
            => fullScreen ? new Resolution { width = width, height = height, refreshRate = refreshRate } : desktop;

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
            refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : desktop.refreshRate;
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2,
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    // Unity's six default quality levels (Very Low .. Ultra); the level starts at 0.
    public static class QualitySettings
    {
        private static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int level;

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Mathf.Clamp(index, 0, levelNames.Length - 1);
        }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
    }

    // Unity's numeric values.
    public enum SystemLanguage
    {
        English = 10,
        German = 15,
        Unknown = 42,
    }

    // The project's layers: Unity's built-in ones and the named layers the game's code looks up.
    // The game's other layers (10, 11) are used by number only.
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "DragLayer", 8 },
            { "ShipModels", 9 },
        };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        // -1 for an unknown name, like the engine.
        public static int NameToLayer(string layerName)
            => layerName != null && layers.TryGetValue(layerName, out int layer) ? layer : -1;

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}

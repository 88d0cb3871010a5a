// Stand-in of the Unity engine for headless runs: the host API. Not part of Unity: it replaces what the editor's
// scenes and prefabs hold and the player loop, so a headless host (example/, tests) can build scenes and run frames.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        // Set by Application.Quit.
        public static bool QuitRequested;

        public static string PersistentDataPath { get; set; } = DefaultPersistentDataPath();

        private static string DefaultPersistentDataPath()
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameHeadless");

        // SceneManager.LoadSceneAsync(name) runs the builder; the objects it creates belong to that scene.
        public static void RegisterScene(string name, Action builder) => SceneManager.builders[name] = builder;

        // Creates and loads a scene now (the first one becomes the active scene); Awake/OnEnable run after the builder.
        public static void CreateScene(string name, Action builder)
            => SceneManager.Load(name, builder, SceneManager.active == null ? LoadSceneMode.Single : LoadSceneMode.Additive);

        // Objects created inside build are a prefab asset: no messages, not found by Find/FindObjectOfType, not updated.
        // Resources.Load(resourcesPath) returns the root (named after the file, as the engine does); Instantiate gives live copies.
        public static GameObject RegisterPrefab(string resourcesPath, Func<GameObject> build)
        {
            GameObject root;
            Engine.prefabDepth++;
            try { root = build(); }
            finally { Engine.prefabDepth--; }
            root.name = resourcesPath.Substring(resourcesPath.LastIndexOf('/') + 1);
            Resources.prefabs[resourcesPath] = root;
            return root;
        }

        // Art the scene's Resources folders hold (icons, textures): Resources.Load and LoadAll find it under the path.
        public static void RegisterAsset(string resourcesPath, Object asset)
        {
            asset.name = resourcesPath.Substring(resourcesPath.LastIndexOf('/') + 1);
            Resources.assets[resourcesPath] = asset;
        }

        // A listener that a scene or prefab file holds (set in the editor): copies of the event call the copy of the target.
        public static void AddPersistentListener(Events.UnityEventBase unityEvent, Object target, string methodName)
            => unityEvent.AddPersistentCall(target, methodName);

        // One whose method the file gives a constant int argument (a tab's index, a menu's number).
        public static void AddPersistentListener(Events.UnityEventBase unityEvent, Object target, string methodName, int argument)
            => unityEvent.AddPersistentCall(target, methodName, argument);

        // A key the user presses: down during the next frame, released after it.
        public static void PressKey(KeyCode key) => Input.pressed.Add(key);

        // A key the user holds: down in the next frame, held in the frames after until released.
        public static void HoldKey(KeyCode key, bool hold)
        {
            if (hold && Input.held.Add(key)) Input.pressed.Add(key);
            else if (!hold) Input.held.Remove(key);
        }

        // A mouse button (0 left, 1 right, 2 middle) the user holds: down in the next frame, held until released, up in the frame after.
        public static void HoldMouseButton(int button, bool hold)
        {
            if (hold && Input.buttonsHeld.Add(button)) Input.buttonsDown.Add(button);
            else if (!hold && Input.buttonsHeld.Remove(button)) Input.buttonsUp.Add(button);
        }

        // The mouse wheel turned by this many notches (up is positive) during the next frame.
        public static void Scroll(float notches) => Input.scroll = new Vector2(0, notches);

        // One engine frame.
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            SceneManager.RunPending();      // scene loads and unloads asked for last frame
            Engine.RunStarts();             // Start before the first Update
            Engine.RunFixedUpdate();
            Engine.RunUpdate();
            Engine.StepCoroutines(false);   // yield null, WaitForSeconds, WaitUntil, nested...
            Engine.RunLateUpdate();
            Engine.ProcessDestroys();
            Engine.StepCoroutines(true);    // WaitForEndOfFrame
            Engine.ProcessDestroys();
            Engine.EndFrame();
            Input.pressed.Clear();
            Input.scroll = Vector2.zero;
            Input.buttonsDown.Clear();
            Input.buttonsUp.Clear();
            Input.lastMousePosition = Input.mousePosition;
        }

        // Destroys everything and forgets scenes, prefabs, registrations and time (for tests).
        public static void Reset()
        {
            Engine.Reset();
            SceneManager.Reset();
            Resources.Clear();
            Time.Reset();
            Input.pressed.Clear();
            Input.held.Clear();
            Input.scroll = Vector2.zero;
            Input.buttonsHeld.Clear();
            Input.buttonsDown.Clear();
            Input.buttonsUp.Clear();
            Input.lastMousePosition = Input.mousePosition;
            QuitRequested = false;
            Application.runInBackground = false;
        }
    }
}

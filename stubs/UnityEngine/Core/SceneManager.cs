// Stand-in of the Unity engine for headless runs: scenes, built by the builders the host registered (EngineHost).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        internal readonly int handle;

        internal Scene(int handle) { this.handle = handle; }

        internal SceneData data => SceneManager.Data(handle);

        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<Action> pending = new List<Action>();
        private static int lastHandle;
        internal static SceneData active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static SceneData Data(int handle) => scenes.TryGetValue(handle, out SceneData d) ? d : null;

        // A scene that isn't loaded gives an invalid Scene.
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in scenes.Values)
                if (d.loaded && d.name == name) return new Scene(d.handle);
            return default(Scene);
        }

        // Objects created from now on (outside a scene's builder) belong to the active scene.
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            active = scene.data;
            return true;
        }

        // The scene is built at the start of the next frame (EngineHost.Frame).
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pending.Add(() =>
            {
                // Without a builder this stub logs the error yet still loads an empty scene and
                // completes the operation, whereas Unity loads nothing for a scene it doesn't
                // know.
                if (!builders.TryGetValue(sceneName, out Action builder))
                    Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because the host registered no builder for it (loaded empty).");
                Load(sceneName, builder, mode);
                op.isDone = true;
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData d = GetSceneByName(sceneName).data;
            if (d == null) return null;
            // Unity refuses to unload the last loaded scene, but this stub unloads it too, which
            // leaves no active scene.
            var op = new AsyncOperation();
            pending.Add(() =>
            {
                if (d.loaded) Unload(d);
                op.isDone = true;
            });
            return op;
        }

        internal static void RunPending()
        {
            Action[] now = pending.ToArray();
            pending.Clear();
            foreach (Action a in now) a();
        }

        // Builds the scene: the builder's objects belong to it and get Awake/OnEnable once it is done, then sceneLoaded.
        internal static SceneData Load(string name, Action builder, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in new List<SceneData>(scenes.Values))
                    if (old.loaded) Unload(old);
            var d = new SceneData { handle = ++lastHandle, name = name };
            scenes[d.handle] = d;
            SceneData outer = Engine.building;
            Engine.building = d;
            Engine.hold++;
            try { builder?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                Engine.hold--;
                Engine.building = outer;
            }
            d.loaded = true;
            if (active == null || mode == LoadSceneMode.Single) active = d;
            foreach (GameObject root in Engine.Roots(d)) Engine.Refresh(root);
            try { sceneLoaded?.Invoke(new Scene(d.handle), mode); }
            catch (Exception e) { Debug.LogException(e); }
            return d;
        }

        internal static void Unload(SceneData d)
        {
            foreach (GameObject root in Engine.Roots(d)) Engine.DestroyNow(root);
            d.loaded = false;
            if (active == d)
            {
                active = null;
                foreach (SceneData other in scenes.Values)
                    if (other.loaded) { active = other; break; }
            }
            try { sceneUnloaded?.Invoke(new Scene(d.handle)); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Reset()
        {
            scenes.Clear();
            builders.Clear();
            pending.Clear();
            active = null;
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }

    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public bool loaded;
    }
}

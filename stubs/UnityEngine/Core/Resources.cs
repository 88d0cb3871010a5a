// Stand-in of the Unity engine for headless runs: Resources (prefabs the host registered, blank placeholders for art).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        // Without a type only a registered prefab can be found.
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (prefabs.TryGetValue(path, out GameObject prefab))
                return Match(prefab, systemTypeInstance);
            if (assets.TryGetValue(path, out Object asset) && systemTypeInstance.IsInstanceOfType(asset))
                return asset;
            return Placeholder(path, systemTypeInstance);
        }

        // Prefabs and art registered at the path or in the folder below it.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var result = new List<T>();
            foreach (KeyValuePair<string, GameObject> p in prefabs)
                if (InFolder(p.Key, path) && Match(p.Value, typeof(T)) is T found)
                    result.Add(found);
            foreach (KeyValuePair<string, Object> a in assets)
                if (InFolder(a.Key, path) && a.Value is T found)
                    result.Add(found);
            return result.ToArray();
        }

        private static bool InFolder(string key, string path)
        {
            return key == path || key.StartsWith(path + "/", StringComparison.Ordinal);
        }

        // Every GameObject or component, active or not, prefab assets included; the array's element type is `type`.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = new List<Object>(Engine.Find(type, Engine.objects, true));
            found.AddRange(Engine.Find(type, Engine.assets, true));
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        private static Object Match(GameObject prefab, Type type)
        {
            if (type.IsInstanceOfType(prefab)) return prefab;
            return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : null;
        }

        // Art types (Texture, Sprite, AudioClip, Material...): a blank object named after the file, the same one each time.
        private static Object Placeholder(string path, Type type)
        {
            if (type == typeof(Object) || type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(GameObject).IsAssignableFrom(type)
                || typeof(Component).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                return null;
            string key = type.FullName + ":" + path;
            if (!placeholders.TryGetValue(key, out Object o))
            {
                o = (Object)Activator.CreateInstance(type);
                o.name = path.Substring(path.LastIndexOf('/') + 1);
                placeholders[key] = o;
            }
            return o;
        }

        internal static void Clear()
        {
            prefabs.Clear();
            assets.Clear();
            placeholders.Clear();
        }
    }
}

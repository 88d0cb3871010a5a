// Stand-in of the Unity engine for headless runs: UnityEngine.Object (destroyed objects compare equal to null).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;
        private int instanceId = ++lastInstanceId;
        private string objectName;
        internal bool destroyed;

        public string name
        {
            get { return this is Component c ? c.gameObject?.name : objectName; }
            set
            {
                if (this is Component c) c.gameObject.name = value;
                else objectName = value;
            }
        }

        public int GetInstanceID() => instanceId;

        // Alive = not destroyed; a component made with `new` instead of AddComponent has no object behind it.
        internal static bool IsAlive(Object o) => !(o is null) && !o.destroyed && !(o is Component c && c.gameObject is null);

        public static bool operator ==(Object x, Object y)
        {
            if (x is null || y is null || !IsAlive(x) || !IsAlive(y))
            {
                if (!(x is null) && !(y is null)) return ReferenceEquals(x, y);
                return !IsAlive(x) && !IsAlive(y);
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Instantiate: clones a GameObject with its children and components (or copies an asset).
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => EngineSerializer.Instantiate(original, null, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => EngineSerializer.Instantiate(original, parent, position, rotation);

        public static T Instantiate<T>(T original) where T : Object
            => (T)EngineSerializer.Instantiate(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)EngineSerializer.Instantiate(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)EngineSerializer.Instantiate(original, parent, position, rotation);

        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = ++lastInstanceId;
            copy.objectName = objectName + "(Clone)";
            return copy;
        }

        // The object goes at the end of the frame (or t seconds of scaled time later).
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!(obj is null)) Engine.QueueDestroy(obj, t);
        }

        public static void DestroyObject(Object obj) => Destroy(obj, 0f);

        // Live objects only: not prefab assets, not on inactive GameObjects.
        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (Object o in Engine.Find(typeof(T), Engine.objects, false)) result.Add((T)o);
            return result.ToArray();
        }
    }
}

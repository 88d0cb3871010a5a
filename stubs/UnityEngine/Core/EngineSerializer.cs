// Stand-in of the Unity engine for headless runs: what the engine's serializer does to components (Instantiate copies, defaults for new components).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class EngineSerializer
    {
        private const int MaxDepth = 10; // the engine's nesting limit for plain serialized classes
        private const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Assembly engine = typeof(Object).Assembly;
        private static readonly Type[] coreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };
        private static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> fillFields = new Dictionary<Type, FieldInfo[]>();

        // ---- Instantiate ----
        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.go;
            if (source is null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>(new ByReference());
            GameObject clone;
            Engine.hold++;
            try
            {
                clone = CloneTree(source, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
                clone.name = source.name + "(Clone)";
                if (!(parent is null)) clone.tf.SetParent(parent, false);
                if (position.HasValue)
                {
                    clone.tf.position = position.Value;
                    clone.tf.rotation = rotation.Value;
                }
                else if (parent is null)
                {
                    clone.tf.localPosition = source.tf.position;
                    clone.tf.localRotation = source.tf.rotation;
                }
            }
            finally { Engine.hold--; }
            Engine.Refresh(clone);
            return original is GameObject ? clone : map[original];
        }

        // New objects and components (constructors and field initializers run), no messages yet.
        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, selfActive = src.selfActive };
            if (src.tf is RectTransform srcRect) ((RectTransform)g.tf.ReplaceWith(new RectTransform())).CopyRect(srcRect);
            g.tf.CopyLocal(src.tf);
            map[src] = g;
            map[src.tf] = g.tf;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(copy);
                if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
                map[c] = copy;
            }
            foreach (Transform child in src.tf.children)
            {
                GameObject cg = CloneTree(child.go, map);
                cg.tf.parentT = g.tf;
                g.tf.children.Add(cg.tf);
            }
            return g;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in CopyFieldsOf(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        // Objects inside the copied hierarchy point at their copies; other objects are kept; plain data is copied.
        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null string, array, list or [Serializable] object stays null in the copy; Unity's
            // serializer gives the clone "", an empty array or list, or a new object instead.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType && t.Assembly == engine) return v;
            if (v is Array a)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return r;
            }
            if (IsList(t))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) r.Add(CopyValue(item, map, depth));
                return r;
            }
            if (depth >= MaxDepth) return null;
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null || t.IsValueType
                ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        // ---- defaults for a new component ----
        // Null serialized fields get what the engine's loader gives them: "" , empty arrays and lists, new plain [Serializable] objects.
        internal static void FillNulls(object target, int depth)
        {
            foreach (FieldInfo f in FillFieldsOf(target.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(target);
                if (v != null)
                {
                    if (depth < MaxDepth && t.IsClass && !(v is Object) && !(v is string) && !(v is IList)) FillNulls(v, depth + 1);
                    continue;
                }
                if (t == typeof(string)) v = "";
                else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (IsList(t)) v = Activator.CreateInstance(t);
                else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && depth < MaxDepth
                         && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    v = Activator.CreateInstance(t, true);
                    FillNulls(v, depth + 1);
                }
                else continue;
                f.SetValue(target, v);
            }
        }

        // ---- which fields ----
        // Copied by Instantiate: the game's serialized fields; the engine's own types keep all their state.
        private static FieldInfo[] CopyFieldsOf(Type type)
        {
            if (!copyFields.TryGetValue(type, out FieldInfo[] found))
                copyFields[type] = found = FieldsOf(type).Where(f => f.DeclaringType.Assembly == engine || IsSerializedField(f)).ToArray();
            return found;
        }

        private static FieldInfo[] FillFieldsOf(Type type)
        {
            if (!fillFields.TryGetValue(type, out FieldInfo[] found))
                fillFields[type] = found = FieldsOf(type).Where(IsSerializedField).ToArray();
            return found;
        }

        private static IEnumerable<FieldInfo> FieldsOf(Type type)
        {
            for (Type k = type; k != null && k != typeof(object) && Array.IndexOf(coreTypes, k) < 0; k = k.BaseType)
                foreach (FieldInfo f in k.GetFields(Fields))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && IsSerializableType(f.FieldType))
                        yield return f;
        }

        private static bool IsSerializedField(FieldInfo f)
            => f.IsPublic || f.CustomAttributes.Any(a => a.AttributeType.Name == "SerializeField");

        // Types the engine serializes: primitives, enums, strings, engine objects and structs, [Serializable] classes, arrays and lists of these.
        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (IsList(t)) return IsElementType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.Assembly == engine) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsElementType(Type e) => !e.IsArray && !IsList(e) && IsSerializableType(e);

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private sealed class ByReference : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
            public int GetHashCode(Object o) => RuntimeHelpers.GetHashCode(o);
        }
    }
}

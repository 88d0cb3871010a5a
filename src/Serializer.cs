/*
 * Walks object graphs field by field through reflection, with one code path for both directions:
 * subclasses supply the primitive Serialize<T> plus the handling of references, transforms and
 * textures, and IsWriting tells each step whether to emit or fill values. SerializeObject picks a
 * strategy from the declared type, SerializeMembers feeds every field through it, and arrays,
 * lists, queues and dictionaries write a size before their elements. Because reading consumes
 * exactly the same sequence of primitive records, reader and writer must make the same calls in
 * the same order. Every object whose members were processed is remembered, and
 * FinalizeSerialization calls each one back after the whole pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class Serializer
{
    /// <summary>
    /// Moves one value. When writing it emits the value; when reading it replaces the value, which
    /// is why it takes a ref.
    /// </summary>
    public abstract void Serialize<T>(ref T value_);

    public abstract void SerializeMonoObject(ref SerializableMonoBehaviour o);

    public abstract void SerializeNonMonoObject(ref SerializableNoMonoBehaviour o);

    public abstract void SerializeTransformation(ref Transform trans);

    public abstract void SerializeGameObjectTransformation(Transform trans);

    public abstract void SerializeTexture(ref Texture2D texture);

    public int versionNumber;

    public abstract bool IsWriting();

    /// <summary>
    /// Filled after each object's members are done, so an object reached through another object's
    /// fields is added before its owner, and FinalizeSerialization calls the inner objects first.
    /// </summary>
    private List<IAutoSerializable> allSerializables = new List<IAutoSerializable>();

    /// <summary>
    /// Statistics counters, bumped as members, arrays, lists and dictionaries are processed.
    /// </summary>
    private int numSerializedMembers;
    private int numMembersChecked;
    private int numSerializedLists;
    private int numSerializedArrays;
    private int numSerializedDictionaries;

    /// <summary>
    /// Call only once the whole graph is read or written, so every object's fields are already in
    /// place when its finalize hook runs.
    /// </summary>
    public void FinalizeSerialization()
    {
        foreach (IAutoSerializable serializer in allSerializables)
        {
            serializer.FinalizeSerializationFromSerializer(this);
        }
    }

    /// <summary>
    /// Order x, y, z must match on both sides; the rotation below uses w, x, y, z.
    /// </summary>
    public void SerializePosition(ref Vector3 pos)
    {
        Serialize<float>(ref pos.x);
        Serialize<float>(ref pos.y);
        Serialize<float>(ref pos.z);
    }

    public void SerializeRotation(ref Quaternion rot)
    {
        Serialize<float>(ref rot.w);
        Serialize<float>(ref rot.x);
        Serialize<float>(ref rot.y);
        Serialize<float>(ref rot.z);
    }

    /// <summary>
    /// Dispatch order matters: Versioned types handle their own format, while Excluded types and
    /// delegates write and read nothing, so both sides skip them. Every other type gets a null flag
    /// first. For example, an int field emits the outer flag (false), the inner isNull flag (false)
    /// and then the int itself, which makes three formatter records.
    /// </summary>
    public object SerializeObject(object obj, Type objectType)
    {
        if (typeof(Versioned).IsAssignableFrom(objectType))
        {
            Versioned serialized = (Versioned)obj;
            serialized.Serialize(this);
            return serialized;
        }

        if (typeof(Excluded).IsAssignableFrom(objectType))
        {
            return obj;
        }

        bool nulled = false;
        if (IsWriting() && obj == null)
        {
            nulled = true;
        }

        // On read, nulled starts false and is overwritten by the stored flag.
        Serialize(ref nulled);
        if (nulled)
        {
            obj = null;
            return obj;
        }

        if (typeof(SerializableMonoBehaviour).IsAssignableFrom(objectType))
        {
            SerializableMonoBehaviour serializable = (SerializableMonoBehaviour)obj;
            SerializeMonoObject(ref serializable);
            return serializable;
        }

        if (typeof(SerializableNoMonoBehaviour).IsAssignableFrom(objectType))
        {
            SerializableNoMonoBehaviour serializable = (SerializableNoMonoBehaviour)obj;
            SerializeNonMonoObject(ref serializable);
            return serializable;
        }

        if (objectType == typeof(Transform))
        {
            Transform trans = (Transform)obj;
            SerializeTransformation(ref trans);
            return trans;
        }

        if (objectType == typeof(Vector3))
        {
            if (!IsWriting())
            {
                // When reading, obj is null, so a default Vector3 is boxed first so the unboxing
                // cast below can succeed.
                obj = new Vector3();
            }

            Vector3 pos = (Vector3)obj;
            SerializePosition(ref pos);
            return pos;
        }

        if (typeof(Delegate).IsAssignableFrom(objectType))
        {
            return obj;
        }

        // When writing, obj is an Array; when reading, obj is null, so the declared type must be
        // checked as well.
        if (obj is Array || objectType.IsArray)
        {
            Type elementType = objectType.GetElementType();
            Array array = (Array)obj;
            SerializeArray(ref array, elementType);
            return array;
        }

        // Dictionary<,> is matched before other collections. Lists of GameObject and any
        // collection that is neither List<> nor Queue<> are returned unchanged with nothing
        // written, and the reader skips them the same way.
        if (objectType.GetInterface("ICollection") != null)
        {
            bool isDictionary = objectType.IsGenericType
                && objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>);
            if (isDictionary)
            {
                Type elementType = objectType.GetGenericArguments()[0];
                Type secondaryType = objectType.GetGenericArguments()[1];
                IDictionary dict = obj as IDictionary;
                SerializeDictionary(ref dict, elementType, secondaryType);
                return dict;
            }

            Type elementType1 = objectType.GetGenericArguments()[0];
            if (elementType1 == typeof(GameObject))
            {
                return obj;
            }
            if (objectType.IsGenericType)
            {
                if (objectType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    IList list = (IList)obj;
                    SerializeList(ref list, elementType1);
                    return list;
                }

                if (objectType.GetGenericTypeDefinition() == typeof(Queue<>))
                {
                    IEnumerable enumerable = obj as IEnumerable;
                    SerializeQueue(ref enumerable, elementType1);
                    return enumerable;
                }
            }

            return obj;
        }
        
        // A null string is written as an empty one, so it reads back as "" rather than null.
        if (objectType == typeof(String))
        {
            if (!IsWriting())
            {
                obj = String.Empty;
            }
            else if (obj == null)
            {
                obj = String.Empty;
            }

            Serialize(ref obj);
            return obj;
        }

        // Primitives, enums and [Serializable] types are passed whole to the formatter behind a
        // second null flag. When reading, a fresh instance is made first; Activator needs a
        // parameterless constructor for reference types. The instance is then replaced by the
        // deserialized value.
        if (objectType.IsSerializable)
        {
            try
            {
                bool isNull = false;
                if (IsWriting() && obj == null)
                {
                    isNull = true;
                }
                this.Serialize(ref isNull);

                if (!IsWriting())
                {
                    if (!isNull)
                    {
                        obj = Activator.CreateInstance(objectType);
                    }
                    else
                    {
                        obj = null;
                    }
                }

                if (!isNull)
                {
                    Serialize(ref obj);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                throw e;
            }
            return obj;
        }

        // Any other type passes through unchanged and writes nothing.
        return obj;
    }

    /// <summary>
    /// serializeGameObject is true only for the first serializable component of a game object, so
    /// the transform and name are stored once per game object.
    /// </summary>
    protected void SerializeMembersOfMonoObject(SerializableMonoBehaviour obj, bool serializeGameObject)
    {
        if  (serializeGameObject)
        {
            // Serialize Transformation
            SerializeGameObjectTransformation(obj.transform);

            string name = obj.name;
            Serialize<string>(ref name);
            obj.name = name;
        }

        SerializeMembers(obj);
        // The cast requires every processed object to implement IAutoSerializable.
        allSerializables.Add((IAutoSerializable)obj);
    }

    protected void SerializeMembersOfNonMonoObject(SerializableNoMonoBehaviour obj)
    {
        SerializeMembers(obj);
        allSerializables.Add((IAutoSerializable)obj);
    }

    /// <summary>
    /// On write, the assignments put back the same values; on read, they apply the stored position
    /// and rotation.
    /// </summary>
    protected void SerializeTransformationData(Transform trans)
    {
        Vector3 pos = trans.position;
        Serialize<float>(ref pos.x);
        Serialize<float>(ref pos.y);
        Serialize<float>(ref pos.z);
        trans.position = pos;

        Quaternion rot = trans.rotation;
        Serialize<float>(ref rot.w);
        Serialize<float>(ref rot.x);
        Serialize<float>(ref rot.y);
        Serialize<float>(ref rot.z);
        trans.rotation = rot;
    }

    /// <summary>
    /// Visits the fields of the runtime type and of each base type up to, but not including,
    /// SerializableMonoBehaviour or SerializableNoMonoBehaviour. Fields declared on those classes
    /// and above are never visited, and properties are ignored.
    /// </summary>
    private void SerializeMembers (object obj)
    {
        Type curType = obj.GetType();
        System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance;

        while (curType != typeof(SerializableMonoBehaviour) && curType != typeof(SerializableNoMonoBehaviour))
        {
            System.Reflection.MemberInfo[] members = curType.GetMembers(flags);
            foreach (System.Reflection.MemberInfo info in members)
            {
                numMembersChecked++;
                System.Reflection.MemberTypes memberType = info.MemberType;
                switch (memberType)
                {
                    case System.Reflection.MemberTypes.Field:
                        {
                            // The current value is fetched first so the writer has something to
                            // emit; the reader's result replaces it through SetValue.
                            object member = ((System.Reflection.FieldInfo)info).GetValue(obj);
                            Type fieldType = ((System.Reflection.FieldInfo)info).FieldType;
                            try
                            {
                                SerializeMember(obj, member, fieldType, info);
                            }
                            catch (Exception e)
                            {
                                Debug.Log(e);
                                throw e;
                            }
                        }
                        break;
                }
            }

            curType = curType.BaseType;
            // Public is dropped after the first level because inherited public fields were already
            // returned at the runtime type; base levels add their own private fields.
            flags = System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance;
        }
    }

    private void SerializeMember(object obj, object member, Type fieldType, System.Reflection.MemberInfo info)
    {
        // Unity object fields such as GameObject or Texture2D are skipped entirely, and nothing is
        // written for them.
        if (!IsSerialized(fieldType))
        {
            return;
        }

        numSerializedMembers++;

        member = SerializeObject(member, fieldType);

        ((System.Reflection.FieldInfo)info).SetValue(obj, member);
    }

    /// <summary>
    /// Writes the rank, then each length, then elements in row-major order with the last index
    /// changing fastest. When reading, a new array is created from the stored lengths before the
    /// elements are filled.
    /// </summary>
    private void SerializeArray(ref Array array, Type elementType)
    {
        if (!IsSerialized(elementType))
        {
            return;
        }

        numSerializedArrays++;

        int numDimensions = IsWriting() ? array.Rank : 0;
        Serialize(ref numDimensions);
        int[] dimensions = new int[numDimensions];

        bool empty = true;

        for(int i = 0; i < numDimensions; ++i)
        {
            dimensions[i] = IsWriting() ? array.GetLength(i) : 0;
            Serialize(ref dimensions[i]);
            if (dimensions[i] > 0)
            {
                empty = false;
            }
        }

        if (!IsWriting())
        {
            array = Array.CreateInstance(elementType, dimensions);
        }

        // The element loop is skipped when no length is positive.
        if (empty)
        {
            return;
        }

        int[] indices = new int[numDimensions];
        for (int i = 0; i < numDimensions; ++i)
        {
            indices[i] = 0;
        }

        bool done = false;

        while (!done)
        {
            {
                object element = (array.GetValue(indices));
                element = SerializeObject(element, elementType);
                array.SetValue(element, indices);

                done = true;

                // Works like an odometer: for a 2x3 array, indices go [0,0],[0,1],[0,2], then
                // [0,3] overflows and resets to [1,0], and the walk ends when index 0 rolls past
                // 1.
                for (int i = indices.Length - 1; i >= 0; i--)
                {
                    indices[i]++;
                    if (indices[i] < dimensions[i])
                    {
                        done = false;
                        break;
                    }

                    indices[i] = 0;

                }
            }
        }
    }

    /// <summary>
    /// Writes the count, then key, value pairs one after another. The reader builds a new
    /// Dictionary of the same key and value types.
    /// </summary>
    private void SerializeDictionary(ref IDictionary dict, Type keyType, Type valueType)
    {
        if (!IsSerialized(keyType) || !IsSerialized(valueType))
        {
            return;
        }

        numSerializedDictionaries++;

        int size = IsWriting() ? dict.Count : 0;
        Serialize(ref size);

        if (!IsWriting())
        {
            dict = (IDictionary)(Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyType, valueType)));

            for (int i = 0; i < size; ++i)
            {
                object key = null;
                object value = null;

                key = SerializeObject(key, keyType);
                value = SerializeObject(value, valueType);

                // A null key is logged and dropped, but its pair has already been consumed from
                // the stream, so the reading stays aligned.
                if (key != null)
                {
                    dict[key] = value;
                }
                else
                {
                    Debug.LogError("Dictionary with invalid key (null) was serialized");
                }
            }
        }
        else
        {
            // Entries are copied into arrays first so the key and value records can be emitted in
            // the same pair order the reader expects.
            object[] keys = new object[size];
            object[] values = new object[size];
            int index = 0;
            foreach (DictionaryEntry element in dict)
            {
                keys[index] = element.Key;
                values[index] = element.Value;
                index++;
            }

            for (int i = 0; i < size; ++i)
            {
                SerializeObject(keys[i], keyType);
                SerializeObject(values[i], valueType);
            }
        }
    }

    /// <summary>
    /// Count first, then each element. The reader builds a new List&lt;T&gt; for the element type
    /// instead of filling the existing one.
    /// </summary>
    private void SerializeList(ref IList list, Type elementType)
    {
        if (!IsSerialized(elementType))
        {
            return;
        }

        numSerializedLists++;

        int size = IsWriting() ? list.Count : 0;
        Serialize(ref size);

        if (!IsWriting())
        {
            list = (IList)(Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType)));

            for (int i = 0; i < size; ++i)
            {
                object element = null;
                try
                {
                    element = SerializeObject(element, elementType);
                    list.Add(element);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    throw e;
                }
            }
        }
        else
        {
            for (int i = 0; i < size; ++i)
            {
                object element = (list[i]);
                element = SerializeObject(element, elementType);
            }
        }
    }

    /// <summary>
    /// A queue offers no index, so when writing it is enumerated once to count its elements before
    /// they are emitted. When reading, the elements are collected into a List&lt;T&gt;, which is
    /// then handed to the Queue&lt;T&gt; constructor, so front-to-back order is kept.
    /// </summary>
    private void SerializeQueue(ref IEnumerable queue, Type elementType)
    {
        if (!IsSerialized(elementType))
        {
            return;
        }

        Type listType = typeof(List<>).MakeGenericType(elementType);
        IList tempList = (IList)(Activator.CreateInstance(listType));

        int size = 0;
        if (IsWriting())
        {
            foreach (object element in queue)
            {
                size++;
                tempList.Add(element);
            }
        }

        Serialize(ref size);

        if (!IsWriting())
        {
            for (int i = 0; i < size; ++i)
            {
                object element = null;
                try
                {
                    element = SerializeObject(element, elementType);
                    tempList.Add(element);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    throw e;
                }
            }

            Type queueType = typeof(Queue<>).MakeGenericType(elementType);
            queue = (IEnumerable)Activator.CreateInstance(queueType, tempList);
        }
        else
        {
            foreach (object element in queue)
            {
                SerializeObject(element, elementType);
            }
        }
    }

    /// <summary>
    /// Rejects Unity objects except SerializableMonoBehaviour types: a Transform or GameObject is
    /// refused, while an int, a string or a component deriving from SerializableMonoBehaviour is
    /// accepted.
    /// </summary>
    private bool IsSerialized(Type type)
    {
        if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(SerializableMonoBehaviour).IsAssignableFrom(type))
        {
            return false;
        }
        else
        {
            return true;
        }
    }
}

/*
 * Rebuilds a saved scene by consuming formatter records in exactly the order SerializerWrite
 * produced them. Every primitive read goes through a BinaryFormatter whose binder only admits
 * whitelisted types. Game objects are created from prefabs and registered by the writer's ids, so
 * repeated references resolve to the same instance. Open must be called before any read, and Close
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;

public class SerializerRead : Serializer
{
    StreamReader reader;
    BinaryReader binaryReader;
    /// <summary>
    /// Every type named in the stream passes through SaveDataBinder before it is deserialized.
    /// </summary>
    BinaryFormatter formatter = new BinaryFormatter { Binder = new SaveDataBinder() };

    private sealed class SaveDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // An unknown or refused type raises SerializationException, which stops the whole
            // load.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("Type not allowed in save data: " + typeName);
            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type. Generic types must come from
        /// System.Collections.Generic or this assembly, and every argument must pass too:
        /// Dictionary&lt;int, string[]&gt; is accepted because int, string[] and string all pass.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.IsGenericType)
            {
                Type def = type.GetGenericTypeDefinition();
                // Collections inside serializable game classes bring their pairs and comparers.
                if (def.Namespace != "System.Collections.Generic" && def.Assembly != typeof(SerializerRead).Assembly)
                    return false;
                foreach (Type arg in type.GetGenericArguments())
                    if (!IsAllowed(arg))
                        return false;
                return true;
            }
            // UnitySerializationHolder is the holder the formatter uses for stored Type values,
            // such as those written by Serialize<Type>.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type.FullName == "System.UnitySerializationHolder" || type.Namespace == "System.Collections.Generic"
                || type.Assembly == typeof(SerializerRead).Assembly || type.Assembly == typeof(Vector3).Assembly;
        }
    }

    /// <summary>
    /// Maps the writer's ids to objects already created during this load. Game objects, non-Mono
    /// objects and transforms each have their own table.
    /// </summary>
    Dictionary<int, GameObject> serializedReferences = new Dictionary<int, GameObject>();
    Dictionary<int, SerializableNoMonoBehaviour> serializedNonMonoReferences = new Dictionary<int, SerializableNoMonoBehaviour>();
    Dictionary<int, Transform> serializedTransformations = new Dictionary<int, Transform>();

    /// <summary>
    /// Returns false if a reader already exists. Close does not clear it, so each instance can open
    /// only one file.
    /// </summary>
    public bool Open(string fileName)
    {
        if (reader != null)
            return false;

        reader = new StreamReader(fileName);
        binaryReader = new BinaryReader(reader.BaseStream);
        
        return true;
    }

    public override bool IsWriting()
    {
        return false;
    }

    public bool Close()
    {
        reader.Close();

        return true;
    }

    /// <summary>
    /// The header of byte count, width and height comes through the formatter; the PNG bytes then
    /// come raw through binaryReader on the same stream. LoadImage resizes the texture to match the
    /// image.
    /// </summary>
    public override void SerializeTexture(ref Texture2D texture)
    {
        int size = 0;
        int width = 0;
        int height = 0;

        Serialize<int>(ref size);
        Serialize<int>(ref width);
        Serialize<int>(ref height);

        byte[] bytes = binaryReader.ReadBytes(size);
        texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        ImageConversion.LoadImage(texture, bytes);
    }

    /// <summary>
    /// Reads one formatter record. If the read order drifts from the write order, the cast throws
    /// and the exception is logged and rethrown.
    /// </summary>
    public override void Serialize<T>(ref T value)
    {
        try
        {
            object t = formatter.Deserialize(reader.BaseStream);
            value = (T)t;
        }
        catch (Exception e)
        {
            Debug.Log(e);
            throw e;
        }
    }

    /// <summary>
    /// Reads the null flag, then the component type and the game object id. A game object already
    /// built is reused; otherwise it is rebuilt in full, and the component of the stored type is
    /// taken from it.
    /// </summary>
    public override void SerializeMonoObject(ref SerializableMonoBehaviour o)
    {
        bool nulled = false;
        Serialize<bool>(ref nulled);

        if (nulled)
        {
            o = null;
            return;
        }

        Type type = typeof(object);
        Serialize<Type>(ref type);

        GameObject gameObject = null;

        int refID = 0;
        Serialize(ref refID);
        if (serializedReferences.ContainsKey(refID))
        {
            gameObject = serializedReferences[refID];
            o = (SerializableMonoBehaviour)gameObject.GetComponent(type);
            return;
        }
        else
        {
            Transform trans = null;
            gameObject = SerializeGameObject(refID, ref trans);

            o = (SerializableMonoBehaviour)gameObject.GetComponent(type);
        }

        o = (SerializableMonoBehaviour)gameObject.GetComponent(type);
    }

    /// <summary>
    /// The writer stores a null transform as id 0 followed by a true flag. A nonzero id is looked
    /// up among transforms registered so far, or else a new game object is built.
    /// </summary>
    public override void SerializeTransformation(ref Transform trans)
    {
        int serializableID = 0;
        Serialize(ref serializableID);

        if (serializableID == 0)
        {
            bool isNull = false;
            Serialize(ref isNull);

            if (isNull)
            {
                trans = null;
                return;
            }
        }

        if (serializedTransformations.ContainsKey(serializableID))
        {
            trans = serializedTransformations[serializableID];
        }
        else
        {
            SerializeGameObject(serializableID, ref trans);
        }
    }

    public override void SerializeGameObjectTransformation(Transform trans)
    {
        int serializableID = 0;
        Serialize(ref serializableID);
        // Registered before the position and rotation are read, so later references to this id
        // find the existing transform.
        serializedTransformations[serializableID] = trans;
        SerializeTransformationData(trans);
    }

    /// <summary>
    /// Id 0 means null, and a known id returns the shared instance. A new id is followed by its
    /// type, which must derive from SerializableNoMonoBehaviour.
    /// </summary>
    public override void SerializeNonMonoObject(ref SerializableNoMonoBehaviour o)
    {
        int id = 0;
        Serialize<int>(ref id);

        if (id == 0)
        {
            o = null;
            return;
        }

        if (serializedNonMonoReferences.ContainsKey(id))
        {
            o = serializedNonMonoReferences[id];
            return;
        }
        else
        {
            Type type = typeof(object);
            Serialize<Type>(ref type);

            if (type == null || !typeof(SerializableNoMonoBehaviour).IsAssignableFrom(type))
                throw new SerializationException("Type not allowed in save data.");
            o = (SerializableNoMonoBehaviour)Activator.CreateInstance(type);

            // Registered before members are read, so a reference back to this object inside its
            // own fields resolves to this same instance.
            serializedNonMonoReferences[id] = o;

            o.OnAfterCreatedDuringSerialization();
            SerializeMembersOfNonMonoObject(o);
        }
    }

    /// <summary>
    /// Reads the prefab name, position and rotation, then instantiates
    /// Resources/Loadable/&lt;name&gt; under sceneContent. If that fails, for example when no
    /// prefab exists, an empty object with the same name and placement is used instead.
    /// </summary>
    private GameObject SerializeGameObject(int id, ref Transform trans)
    {
        string prefabName = string.Empty;
        Serialize(ref prefabName);

        Vector3 pos = new Vector3();
        SerializePosition(ref pos);

        Quaternion rot = new Quaternion();
        SerializeRotation(ref rot);

        string name = "Loadable/" + prefabName;
        GameObject newObject = null;
        try
        {
            newObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(name), pos, rot, GameController.instance.sceneContent.transform);
        }
        catch (Exception)
        {
            newObject = new GameObject();
            newObject.transform.parent = GameController.instance.sceneContent.transform;
            newObject.transform.position = pos;
            newObject.transform.rotation = rot;
            newObject.name = prefabName;
        }

        // Registered before components are read, so references to this game object from within its
        // own components resolve to it.
        serializedReferences[id] = newObject;

        trans = newObject.transform;

        int numScripts = 0;
        Serialize(ref numScripts);

        bool rootObject = true;

        for (int i = 0; i < numScripts; ++i)
        {
            Type type = typeof(Component);
            Serialize<Type>(ref type);

            if (type == null || !typeof(Component).IsAssignableFrom(type))
                throw new SerializationException("Type not allowed in save data.");
            // A component already on the prefab is reused and only missing types are added. Only
            // serializable components carry member data, and the first of them also reads the
            // transform and name.
            Component component = newObject.GetComponent(type);
            if (component == null)
            {
                component = newObject.AddComponent(type);
            }

            if (typeof(SerializableMonoBehaviour).IsAssignableFrom(type))
            {
                SerializableMonoBehaviour serializeable = (SerializableMonoBehaviour)component;
                serializeable.OnAfterCreatedDuringSerialization();
                SerializeMembersOfMonoObject(serializeable, rootObject);
                rootObject = false;
            }
        }

        return newObject;
    }
}

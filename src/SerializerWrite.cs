/*
 * Writes a scene graph as a sequence of formatter records that SerializerRead consumes in the same
 * order. Game objects, transforms and non-Mono objects are written as ids; the full contents
 * follow only on the first occurrence of each, so shared and cyclic references are stored once.
 * Counters and per-type tallies record how much was written. Open must be called before writing,
 * and Close afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using UnityEngine;


public class SerializerWrite : Serializer
{
    StreamWriter writer;
    BinaryWriter binaryWriter;
    /// <summary>
    /// Statistics counters; they do not affect the output.
    /// </summary>
    int numRawSerializations;

    int numSerializedSerializableNonMonoObjects;
    int numSerializedSerializableMonoObjects;
    int numSerializedReferencesSerializableNonMonoObjects;
    int numSerializedReferencesSerializableMonoObjects;
    int numSerializedMonoObjectScripts;

    BinaryFormatter formatter = new BinaryFormatter();

    /// <summary>
    /// Instance ids of game objects whose full contents are already written.
    /// </summary>
    HashSet<int> serializedObjects = new HashSet<int>();
    /// <summary>
    /// Sequential ids from 1 upward; 0 is reserved for null.
    /// </summary>
    Dictionary<SerializableNoMonoBehaviour, int> serializedNonMonoObjects = new Dictionary<SerializableNoMonoBehaviour, int>();
    HashSet<int> serializedTransformations = new HashSet<int>();
    int currentNonMonoObjectID = 1;

    Dictionary<Type, int> numSerializedSerializableMonoObjectsByType = new Dictionary<Type, int>();
    Dictionary<Type, int> numSerializedSerializableNoMonoObjectsByType = new Dictionary<Type, int>();

    /// <summary>
    /// Returns false if a writer already exists. Close does not clear it.
    /// </summary>
    public bool Open(string fileName)
    {
        if (writer != null)
        {
            return false;
        }

        writer = new StreamWriter(fileName);
        binaryWriter = new BinaryWriter(writer.BaseStream);

        return true;
    }

    public override bool IsWriting()
    {
        return true;
    }

    public bool Close()
    {
        writer.Close();

        return true;
    }

    /// <summary>
    /// Header records first, then the PNG bytes raw through binaryWriter rather than the formatter,
    /// so the reader knows exactly how many bytes to take.
    /// </summary>
    public override void SerializeTexture(ref Texture2D texture)
    {
        byte[] rawData = texture.EncodeToPNG();

        int size = rawData.Length;
        int width = texture.width;
        int height = texture.height;

        Serialize<int>(ref size);
        Serialize<int>(ref width);
        Serialize<int>(ref height);

        binaryWriter.Write(rawData);
    }

    /// <summary>
    /// Each call appends one formatter record to the file stream.
    /// </summary>
    public override void Serialize<T>(ref T value)
    {
        formatter.Serialize(writer.BaseStream, value);
        numRawSerializations++;
    }

    /// <summary>
    /// Writes the null flag, the component's runtime type (which the reader uses with
    /// GetComponent), then the owning game object.
    /// </summary>
    public override void SerializeMonoObject(ref SerializableMonoBehaviour o)
    {
        numSerializedReferencesSerializableMonoObjects++;

        bool nulled = false;
        if (o == null)
        {
            nulled = true;
            Serialize<bool>(ref nulled);
            return;
        }

        Serialize<bool>(ref nulled);

        Type type = o.GetType();
        Serialize<Type>(ref type);

        SerializeGameObject(((Component)o).gameObject);
    }

    public override void SerializeGameObjectTransformation(Transform trans)
    {
        // The transform's instance id is stored so the reader can register the rebuilt transform
        // under it.
        int serializableID = trans.GetInstanceID();
        Serialize(ref serializableID);
        serializedTransformations.Add(trans.GetInstanceID());
        SerializeTransformationData(trans);
    }

    /// <summary>
    /// For example, the first new object gets id 1, and 1, its type and its members are written
    /// while the next id becomes 2. A later reference to the same object writes only 1.
    /// </summary>
    public override void SerializeNonMonoObject(ref SerializableNoMonoBehaviour o)
    {
        numSerializedReferencesSerializableNonMonoObjects++;

        if (o == null)
        {
            int nullID = 0;
            Serialize<int>(ref nullID);
            return;
        }

        int id = currentNonMonoObjectID;

        if (serializedNonMonoObjects.ContainsKey(o))
        {
            id = serializedNonMonoObjects[o];
        }

        Serialize<int>(ref id);

        if (id == currentNonMonoObjectID)
        {
            currentNonMonoObjectID++;

            // Recorded before the members are written, so a cycle back to this object emits just
            // its id.
            serializedNonMonoObjects[o] = id;
            Type dataType = o.GetType();
            Serialize<Type>(ref dataType);
            

            numSerializedSerializableNonMonoObjects++;
            if (numSerializedSerializableNoMonoObjectsByType.ContainsKey(o.GetType()))
            {
                numSerializedSerializableNoMonoObjectsByType[o.GetType()]++;
            }
            else
            {
                numSerializedSerializableNoMonoObjectsByType[o.GetType()] = 1;
            }

            SerializeMembersOfNonMonoObject(o);
        }
    }

    public override void SerializeTransformation(ref Transform trans)
    {
        // Two records, 0 and then true, matching what SerializerRead.SerializeTransformation reads
        // for a null.
        if (trans == null)
        {
            int nullID = 0;
            Serialize(ref nullID);

            bool isNull = true;
            Serialize(ref isNull);
            return;
        }

        SerializeGameObject(trans.gameObject);
    }

    /// <summary>
    /// Always writes the game object's id. The prefab name, position, rotation and components
    /// follow only the first time.
    /// </summary>
    private void SerializeGameObject(GameObject obj)
    {
        int id = obj.GetInstanceID();
        Serialize<int>(ref id);

        if (!serializedObjects.Contains(id))
        {
            numSerializedSerializableMonoObjects++;

            string prefabName = obj.GetComponent<SerializableMonoBehaviour>().PrefabName;
            Serialize<string>(ref prefabName);

            Vector3 pos = obj.transform.position;
            SerializePosition(ref pos);

            Quaternion rot = obj.transform.rotation;
            SerializeRotation(ref rot);

            // Added before the components are written, so references back to this object from its
            // own components write only the id.
            serializedObjects.Add(id);

            // Every component's type is written, serializable or not, so the reader can get or add
            // each one. Only SerializableMonoBehaviour components are followed by member data.
            Component[] components = obj.GetComponents<Component>();
            int numComponents = components.Length;
            Serialize<int>(ref numComponents);

            bool rootObject = true;

            for (int i = 0; i < components.Length; ++i)
            {
                numSerializedMonoObjectScripts++;

                Type type = components[i].GetType();
                // Only emits a log message; the output is unchanged.
                if (type.IsAssignableFrom(typeof(TutorialStepShipBattle)))
                {
                    Debug.Log("TutStep");
                }
                Serialize<Type>(ref type);

                if (typeof(SerializableMonoBehaviour).IsAssignableFrom(type))
                {
                    SerializableMonoBehaviour serializeable = (SerializableMonoBehaviour)components[i];
                    SerializeMembersOfMonoObject(serializeable, rootObject);
                    rootObject = false;

                    if (numSerializedSerializableMonoObjectsByType.ContainsKey(type))
                    {
                        numSerializedSerializableMonoObjectsByType[type]++;
                    }
                    else
                    {
                        numSerializedSerializableMonoObjectsByType[type] = 1;
                    }
                }
            }
        }
    }
}

/*
 * Base for MonoBehaviour-serializable objects that report a Transform, which MessageLocation hands
 * to the camera.
 */
using UnityEngine;

public abstract class SerializableMonoBehaviourWithLocation : SerializableMonoBehaviour
{
    public abstract Transform GetLocationTransform();
}

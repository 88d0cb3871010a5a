/*
 * Base for plain serializable objects that report a Transform, which MessageLocation hands to the
 * camera.
 */
using UnityEngine;

public abstract class SerializableNoMonoBehaviourWithLocation : SerializableNoMonoBehaviour
{
    public abstract Transform GetLocationTransform();
}

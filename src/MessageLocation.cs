/*
 * Serializable pointer from a message to either a MonoBehaviour-based or a plain serializable
 * object that has a location. Each constructor fills one of the two references, and
 * GetLocationTransform uses the MonoBehaviour one when it is set and otherwise the other one.
 */
using UnityEngine;

public class MessageLocation : SerializableNoMonoBehaviour
{
    private SerializableMonoBehaviourWithLocation locationMono;
    private SerializableNoMonoBehaviourWithLocation locationNoMono;

    public MessageLocation() { }
    public MessageLocation(SerializableMonoBehaviourWithLocation location)
    {
        locationMono = location;
    }
    public MessageLocation(SerializableNoMonoBehaviourWithLocation location)
    {
        locationNoMono = location;
    }

    public Transform GetLocationTransform()
    {
        if(locationMono != null)
        {
            return locationMono.GetLocationTransform();
        }
        else
        {
            return locationNoMono.GetLocationTransform();
        }
    }
}

/*
 * Serializable holder for a dictionary that maps string keys to Town objects.
 */
using System.Collections.Generic;
using System.Reflection.Emit;

public class TownSerializationHelper : SerializableNoMonoBehaviour
{
    public Dictionary<string, Town> townIDs;
}

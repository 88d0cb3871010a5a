using System;
using Newtonsoft.Json;

/// <summary>
/// Base class for classes which are no MonoBehaviour derivations and want to be serialized during savegames (means most of our route events).
/// Note that a SerializableNoMonoBehaviour should always support the contract
/// for being restored in FinalizeSerializationFromSerializer().
/// To archieve this all public members and properties are used.
/// </summary>
[System.Serializable]
public abstract class SerializableNoMonoBehaviour : IAutoSerializable
{
    public SerializableNoMonoBehaviour()
    {

    }

    public virtual void OnAfterCreatedDuringSerialization()
    {
    }

    /// <summary>
    /// Called after public members are restored; override to rebuild derived state.
    /// </summary>
    public virtual void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        
    }
}

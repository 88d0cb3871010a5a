using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// MonoBehaviour derivation which is self aware that its created from a prefab.
/// Note that a SerializableMonoBehaviour should always support the contract
/// for being restored in FinalizeSerializationFromSerializer().
/// Its public members or properties are used for this.
/// </summary>
public abstract class SerializableMonoBehaviour : MonoBehaviour, IAutoSerializable
{
    public SerializableMonoBehaviour()
    {
        
    }

	protected virtual void Awake()
	{
		// Instances are named after their prefab with the clone suffix removed, so the prefab can
		// be found again when loading.
		prefabName = name;
		prefabName = prefabName.Replace("(Clone)","");
	}

    public virtual void OnAfterCreatedDuringSerialization()
    {
    }

    /// <summary>
    /// Called after members are restored; override to rebuild state that depends on them.
    /// </summary>
    public virtual void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        
    }

    private string prefabName;

    public string PrefabName { get { return prefabName; } }
}

/// <summary>
/// Base class which is used when we want to mark a member of a serializabel as excluded from serialization.
/// Why? Because it is not possible to ignore serialization when we derive from a class which itself
/// should not be ignored when serializing.
/// </summary>
public abstract class Excluded
{
    /// <summary>
    /// A base type lets the serializer recognize every excluded member regardless of its generic
    /// type.
    /// </summary>
    protected Excluded()
    {

    }
}

[System.Serializable]
public class ExcludedFromSerialization<T> : Excluded
{
    /// <summary>
    /// Standard constructor is needed for serialization
    /// </summary>
    public ExcludedFromSerialization()
    {

    }

    public ExcludedFromSerialization(T value)
    {
        // The value lives only in memory and is not kept across save and load.
        this.value = value;
    }

    /// <summary>
    /// The value which is ignored when serialized/deserialized
    /// </summary>
    public T value;
}

[System.Serializable]
public class UnserializedString : ExcludedFromSerialization<string>
{

}

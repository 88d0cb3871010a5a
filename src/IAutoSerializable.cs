/// <summary>
/// An object the Serializer writes or restores; it is finalized once every object is done.
/// </summary>
public interface IAutoSerializable
{
    void FinalizeSerializationFromSerializer(Serializer serializer);
}

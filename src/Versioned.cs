/// <summary>
/// Can be used inside serializables, so that members might only
/// be serialized later than a certain version.
/// When reading, the version number of the serializer decides whether the member
/// is read or set back to its default value.
/// </summary>
public abstract class Versioned
{
    public abstract void Serialize(Serializer ser);

    public Versioned(int minVersion)
    {
        _minVersion = minVersion;
    }

    protected int _minVersion;
}

public class VersionedMember<T> : Versioned
{
    /// <summary>
    /// The initial value is also kept as the default used when reading files older than minVersion.
    /// </summary>
    public VersionedMember(T value,int minVersion) : base(minVersion)
    {
        this.value = value;
        _defaultValue = value;
    }

    public override void Serialize(Serializer ser)
    {
        if (ser.IsWriting())
        {
            // Writing
            if (ser.versionNumber >= _minVersion)
            {
                T tmp = value;
                ser.SerializeObject(tmp, typeof(T));
            }
        }
        else
        {
            // Reading
            if (ser.versionNumber >= _minVersion)
            {
                T tmp = value;
                value = (T)ser.SerializeObject(tmp, typeof(T));
            }
            else
            {
                // Set it back to the default value
                value = _defaultValue;
            }
        }

    }

    public T value;
    private T _defaultValue;
}

/*
 * Deep-copies an object by binary serializing it to memory and reading it back; every type in the
 * graph must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class Util
{
	public static T DeepCopy<T>(T other)
	{
		using (MemoryStream ms = new MemoryStream())
		{
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(ms, other);
			// Rewinds the stream so deserialization reads from the start.
			ms.Position = 0;
			return (T)formatter.Deserialize(ms);
		}
	}
}
